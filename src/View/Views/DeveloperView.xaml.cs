using System.Windows.Controls;

namespace EasyFirewall.View.Views
{
    /// <summary>
    /// The developer test page of DeveloperViewModel, offered by the main window in debug mode.
    /// </summary>
    public partial class DeveloperView : UserControl
    {
        /// <summary>
        /// Loads the markup; the view model comes from the locator.
        /// </summary>
        public DeveloperView() => InitializeComponent();
    }
}
