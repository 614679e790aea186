using System;
using System.Globalization;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    /// <summary>
    /// Passes the values of a multi-binding on as one object array, e.g. as a command parameter.
    /// </summary>
    public class ValuesToArrayConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns a copy of the bound values.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
