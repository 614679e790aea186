using System;
using System.Globalization;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    /// <summary>
    /// Turns the [br/] markers of a text into line breaks, e.g. for the rule wizard's summary.
    /// </summary>
    public class LineBreakMarkupConverter : IValueConverter
    {
        /// <summary>
        /// Returns the text with each [br/] replaced by a new line; null stays null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("[br/]", Environment.NewLine);
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
