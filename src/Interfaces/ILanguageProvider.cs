using AbLanguage.Interface;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Provides the language used for texts.
    /// </summary>
    public interface ILanguageProvider
    {
        /// <summary>
        /// The language used for texts.
        /// </summary>
        ILanguage Language { get; }
    }
}
