using System.Collections.Generic;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the analysis results have changed.
    /// </summary>
    public class AnalysisResultsChanged
    {
        /// <summary>
        /// The current results.
        /// </summary>
        public IEnumerable<AnalysisResultEntryViewModel> CurrentResults { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public AnalysisResultsChanged(IEnumerable<AnalysisResultEntryViewModel> currentResults)
        {
            CurrentResults = currentResults;
        }
    }
}
