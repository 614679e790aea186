// Stand-in for the AbDefault library: the application base that holds the current language.
using System.Windows;
using AbLanguage.Interface;

namespace AbDefault
{
    /// <summary>Base of the application; gives static access to the current language.</summary>
    public abstract class AbstractApplication : Application
    {
        /// <summary>The language the application shows its texts in.</summary>
        public static ILanguage Language { get; set; }
    }
}
