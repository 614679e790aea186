// Stand-in for the AbLanguage library: a language read from one JSON file of key/text pairs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using AbLanguage.Interface;
using AbLanguage.Model;

namespace AbLanguage
{
    /// <summary>Holds the texts of one JSON language file (a flat object of key/text pairs).</summary>
    public class Language : ILanguage
    {
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        /// <inheritdoc/>
        public event Action<LanguageMeta> LanguageChanged;

        /// <summary>Replaces the texts with those of <paramref name="filePath"/> and raises <see cref="LanguageChanged"/>.</summary>
        public void Load(string filePath)
        {
            _texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath));
            LanguageChanged?.Invoke(new LanguageMeta());
        }

        /// <inheritdoc/>
        public string GetTranslation(string key)
        {
            return _texts.TryGetValue(key, out var text) ? text : null;
        }
    }
}
