/*
 * Reports the combined selection state of a group of ISelectable items as a three-state bool, and
 * pushes a bool back onto every item. The multi-value form forwards only its first value and
 * ignores the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using EasyFirewall.Interfaces;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(IList<object>), typeof(bool?))]
    [ValueConversion(typeof(object[]), typeof(bool?))]
    class EntryGroupSelectionToBoolConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IList<object> values = value as IList<object>;
            if (values != null)
            {
                // Every element must implement ISelectable, or Cast throws while counting. With 2
                // of 3 items selected the result is null; with 3 of 3 it is true.
                var count = values.Cast<ISelectable>().Count(r => r.IsSelected);
                if (count > 0)
                {
                    if (count == values.Count)
                    {
                        return true;
                    }
                    return null;
                }
            }
            // Reached for an empty list, for a list with no selected item, or for a value that is
            // not an IList<object>.
            return false;
        }

        public object Convert(object[] values,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var parameterItems = parameter as IEnumerable<object>;
            if (parameterItems != null)
            {
                // The value is unboxed directly, so a null (indeterminate) value throws. Parameter
                // items that are not ISelectable are skipped.
                bool isChecked = (bool)value;
                foreach (ISelectable item in parameterItems.OfType<ISelectable>())
                {
                    item.IsSelected = isChecked;
                }
            }
            // The parameter collection itself is handed back as the new source value.
            return parameter;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
