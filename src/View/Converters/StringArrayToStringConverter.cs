/*
 * Joins a string array into one string and splits edited text back into an array. The binding
 * parameter is the separator, or ", " when no parameter is given.
 */
using System;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(string[]), typeof(string), ParameterType = typeof(string))]
    public class StringArrayToStringConverter : IValueConverter
    {
        #region Message handlers ...................................................................

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            var separator = parameter?.ToString();
            if (separator == null)
            {
                // Only a missing parameter takes the default. An empty-string parameter joins the
                // items with nothing between them.
                separator = _defaultSeparator;
            }
            // A value that is not a string[] throws on this cast.
            return string.Join(separator, (string[])value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inputString = value as string;
            if (!(value is string))
            {
                // A null value also fails this check and throws.
                throw new ArgumentException("value must be a String.", nameof(value));
            }

            var separator = parameter?.ToString();
            if (separator == null)
            {
                separator = _defaultSeparator;
            }

            // StringSplitOptions.None keeps empty entries, so "a, , b" gives "a", "", "b". Text
            // joined by another separator, such as "a,b" under the default, stays one item.
            return inputString?.Split(new[] { separator }, StringSplitOptions.None);
        }

        #endregion

        #region Constants . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .

        /// <summary>
        /// Used by both directions, so joined text splits back along the same boundaries.
        /// </summary>
        private const string _defaultSeparator = ", ";

        #endregion
    }
}
