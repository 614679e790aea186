using EasyFirewall.Model.Enums;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Asks to show the analysis list with a search text and a filter.
    /// </summary>
    public class ShowRuleAnalysis
    {
        /// <summary>
        /// The search text, or null to keep the current one.
        /// </summary>
        public string SearchText { get; }

        /// <summary>
        /// The filter to select.
        /// </summary>
        public AnalysisResultFilter Filter { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public ShowRuleAnalysis(string searchText, AnalysisResultFilter filter)
        {
            SearchText = searchText;
            Filter = filter;
        }
    }
}
