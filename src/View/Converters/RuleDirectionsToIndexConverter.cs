/*
 * Maps a selection of firewall rules to a three-way index by direction. It returns 0 when every
 * item is an outbound rule, 2 when only some are, and 1 when none are or there is no list. Items
 * may be rules, or analysis result entries wrapping a rule. The multi-value form uses only its
 * first value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;

namespace EasyFirewall.View.Converters
{
    [ValueConversion(typeof(IList<object>), typeof(int))]
    [ValueConversion(typeof(object[]), typeof(int))]
    public class RuleDirectionsToIndexConverter : IValueConverter, IMultiValueConverter
    {
        #region Message handlers ...................................................................

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var values = value as IList<object>;
            if (values != null)
            {
                IEnumerable<IFirewallRule> rules = values.OfType<IFirewallRule>();
                if (!rules.Any())
                {
                    // Reached only when no element is a rule. Each element must then be an
                    // AnalysisResultEntryViewModel, or Cast throws during counting.
                    rules = values.Cast<AnalysisResultEntryViewModel>().Select(e => e.Rule);
                }

                int outboundRulesCount = rules.Count(r => r.Direction == FirewallDirection.Outbound);
                if (outboundRulesCount > 0)
                {
                    // Compared with the full list count: 4 items with 1 outbound rule give 2. Any
                    // element that is not a rule keeps the result from reaching 0.
                    if (outboundRulesCount == values.Count)
                    {
                        return 0;
                    }
                    return 2;
                }

            }
            // An empty list also lands here, since its outbound count is 0.
            return 1;
        }

        public object Convert(object[] values,
            Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
