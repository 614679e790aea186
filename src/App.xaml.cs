using AbDefault;

namespace EasyFirewall
{
    /// <summary>
    /// The application; the Main generated from App.xaml is the program's entry point.
    /// </summary>
    public partial class App : AbstractApplication
    {
    }
}
