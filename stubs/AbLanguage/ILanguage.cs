// Stand-in for the AbLanguage library: the translation source the program reads texts from.
using System;
using AbLanguage.Model;

namespace AbLanguage.Interface
{
    /// <summary>Gives the texts of the current language by key.</summary>
    public interface ILanguage
    {
        /// <summary>Raised after another language was loaded.</summary>
        event Action<LanguageMeta> LanguageChanged;

        /// <summary>Returns the text for <paramref name="key"/>, or null when the key is missing.</summary>
        string GetTranslation(string key);
    }
}
