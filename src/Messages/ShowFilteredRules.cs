using EasyFirewall.Model.Enums;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to show the rule list filtered and grouped.
    /// </summary>
    public class ShowFilteredRules
    {
        /// <summary>
        /// The application to filter by, or null.
        /// </summary>
        public string AppFilter { get; }

        /// <summary>
        /// The grouping to select.
        /// </summary>
        public RuleGrouping Grouping { get; }

        /// <summary>
        /// The filter to select.
        /// </summary>
        public RuleFilter Filter { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public ShowFilteredRules(string appFilter, RuleGrouping grouping, RuleFilter filter)
        {
            AppFilter = appFilter;
            Grouping = grouping;
            Filter = filter;
        }
    }
}
