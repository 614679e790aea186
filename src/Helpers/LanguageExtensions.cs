/*
 * Looks up translated text for keys and enum values through an ILanguage, and falls back to the
 * enum's own name when no text is found.
 */
using AbLanguage;
using AbLanguage.Interface;
using System;
using System.Collections.Generic;

namespace EasyFirewall.Helpers.Extensions
{
    public static class LanguageExtensions
    {
        public static string GetTranslation(this ILanguage language, string key)
        {
            if(language is Language l)
                return l.GetTranslation(key);

            return null;
        }

        /// <summary>
        /// First tries "prefix.Type.Value", then "prefix.Value". For example, FirewallAction.Allow
        /// first tries "EasyFirewall.Enum.FirewallAction.Allow". If a [Flags] value has no direct
        /// text, every defined member it contains is translated, and the results are joined with
        /// the separator. A zero-valued member is always included, because HasFlag(0) is true. The
        /// HashSet drops repeated texts.
        /// </summary>
        public static string GetEnumTranslation(this ILanguage language, Enum value, string prefix = null, string separator = ", ")
        {
            prefix = prefix ?? "EasyFirewall.Enum";
            var type = value.GetType();
            var result = GetSingleEnumTranslation(language, value, type, prefix);

            if(string.IsNullOrWhiteSpace(result) && type.IsDefined(typeof(FlagsAttribute), false))
            {
                // Try to find translations for all values which are present.
                var translations = new HashSet<string>();
                foreach(Enum otherValue in type.GetEnumValues())
                {
                    if(value.HasFlag(otherValue))
                        translations.Add(GetSingleEnumTranslation(language, otherValue, type, prefix));
                }
                result = string.Join(separator, translations);
            }

            if(!string.IsNullOrWhiteSpace(result))
                return result;

            return value?.ToString();
        }

        private static string GetSingleEnumTranslation(ILanguage language, Enum value, Type type, string prefix)
        {
            var result = language.GetTranslation($"{prefix}.{type.Name}.{value}");
            
            if(string.IsNullOrWhiteSpace(result))
                result = language.GetTranslation($"{prefix}.{value}");

            return result;
        }
    }
}
