using AbLanguage;
using AbLanguage.Interface;
using System;
using System.Collections.Generic;

namespace EasyFirewall.Helpers
{
    public static class LanguageHelper
    {
        /// <summary>
        /// Returns the translation from the specified language for the given
        /// key.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="key">The key.</param>
        public static string GetTranslation(this ILanguage language, string key)
        {
            // Null when the language is not a Language (or is null), so callers fall back to the
            // enum name.
            return (language as Language)?.GetTranslation(key);
        }

        /// <summary>
        /// Returns the translated value of the specified enum or its name if no translation exists.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="value">The value.</param>
        /// <param name="separator">The separator to use for flags.</param>
        /// <param name="prefix">The prefix to use. Defaults to "EasyFirewall.Enum"</param>
        public static string GetEnumTranslation(this ILanguage language, Enum value, string prefix = null, string separator = ", ")
        {
            prefix = prefix ?? "EasyFirewall.Enum";
            var type = value.GetType();

            //try get single enum
            string result = GetSingleEnumTranslation(language, value, type, prefix);

            //try to get flag combination
            if (String.IsNullOrWhiteSpace(result))
            {
                // Used only when the combined value has no key of its own. For A | B it joins the
                // A and B translations as "A, B". A zero-valued member always passes HasFlag, and
                // the HashSet drops repeated texts.
                if (type.IsDefined(typeof(FlagsAttribute), false))
                {
                    var translations = new HashSet<string>();
                    foreach (Enum enumValue in type.GetEnumValues())
                    {
                        if (value.HasFlag(enumValue))
                        {
                            translations.Add(GetSingleEnumTranslation(language, enumValue, type, prefix));
                        }
                    }
                    result = String.Join(separator, translations);
                }
            }

            // Also used when none of the single flags had a translation.
            return String.IsNullOrWhiteSpace(result) ? value?.ToString() : result;
        }

        private static string GetSingleEnumTranslation(ILanguage language, Enum value, Type type, string prefix)
        {
            // Tries the type-qualified key first, then the bare one. For example,
            // "EasyFirewall.Enum.MyEnum.Value", then "EasyFirewall.Enum.Value".
            var key = $"{prefix}.{type.Name}.{value}";
            string result = GetTranslation(language, key);

            if (String.IsNullOrWhiteSpace(result))
            {
                key = $"{prefix}.{value}";
                result = GetTranslation(language, key);
            }

            return result;
        }
    }
}
