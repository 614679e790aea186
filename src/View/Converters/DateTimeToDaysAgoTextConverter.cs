/*
 * Turns a DateTime into a localized relative-day label. It counts the whole days between now and
 * the value, picks one of three translation keys by that count, and formats the chosen text with
 * the count as its first argument. Only this direction is supported.
 */
using AbDefault;
using System;
using System.Windows.Data;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeToDaysAgoTextConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value or a value that is not a DateTime throws here.
            DateTime date = (DateTime)value;
            // TimeSpan.Days truncates, so 1 day 23 hours gives 1. A date in the future gives zero
            // or a negative count and falls into the first branch.
            var days = (DateTime.Now - date).Days;
            string translation;
            if (days<1)
            {
                //Today
                translation = AbstractApplication.Language.GetTranslation("EasyFirewall.DaysAgo.Today");
            }
            else if (days<2)
            {
                //Yesterday
                translation = AbstractApplication.Language.GetTranslation("EasyFirewall.DaysAgo.Yesterday");
            }
            else
            {
                //More than 2 days ago.
                translation = AbstractApplication.Language.GetTranslation("EasyFirewall.DaysAgo.MoreThan2");
            }
            // The count fills {0} if the translated text has one: a date 5 days and 3 hours back
            // passes 5.
            return string.Format(culture, translation, days);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
