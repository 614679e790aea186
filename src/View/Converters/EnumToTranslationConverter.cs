/*
 * Converts an enum value into display text for WPF bindings by asking the application's language
 * service for its translation; it works one way only.
 */
using AbDefault;
using EasyFirewall.Helpers;
using System;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    /// <summary>
    /// Shows an enum value as its text in the current language (LanguageHelper.GetEnumTranslation).
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToTranslationConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast makes any non-enum value throw InvalidCastException.
            return AbstractApplication.Language.GetEnumTranslation((Enum)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any write-back throws, so bindings that use this converter must stay one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
