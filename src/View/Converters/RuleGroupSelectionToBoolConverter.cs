/*
 * Turns the selection state of a list of firewall rule view models into a three-state check box
 * value and, in reverse, applies a check box value to every rule given as the converter parameter.
 * Convert reads IsSelected from the items, while ConvertBack writes it.
 */
using EasyFirewall.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;


namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(IList<object>), typeof(bool?))]
    [ValueConversion(typeof(object[]), typeof(bool?))]
    class RuleGroupSelectionToBoolConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //let's assume value is an IList<object>
            if (value is IList<object> selectableItems)
            {
                //	find how many selectable items are selected
                var checkedItemsCount = selectableItems.Cast<FirewallRuleViewModel>().Count(r => r.IsSelected);

                //if there are selected items, return true for all and null for some
                if (checkedItemsCount > 0)
                {
                    // For example, 3 of 3 selected gives true and 1 of 3 gives null
                    // (indeterminate); an empty list counts 0 and gives false.
                    if(checkedItemsCount == selectableItems.Count)
                    {
                        return true;
                    }
                    return null;
                }
                else
                {
                    //no selected items return false
                    return false;
                }
            }
            // Anything that is not an IList<object>, including null, reads as unchecked.
            return false;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the first value is converted, and further values are ignored, though a change
            // to any of them makes the MultiBinding call this again.
            return Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var parameterItems = parameter as IEnumerable<object>;

            if (parameterItems != null)
            {
                bool isChecked = (bool)value;
                // OfType skips items that are not rule view models; the parameter itself is
                // returned as the new source value.
                foreach (var item in parameterItems.OfType<FirewallRuleViewModel>())
                {
                    item.IsSelected = isChecked;
                }
            }
            return parameter;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
