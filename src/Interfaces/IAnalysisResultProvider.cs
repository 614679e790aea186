using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Runs the rule analyzers and keeps their latest results.
    /// </summary>
    public interface IAnalysisResultProvider
    {
        /// <summary>
        /// The results of the latest analysis.
        /// </summary>
        IEnumerable<AnalysisResultEntryViewModel> LatestResults { get; }

        /// <summary>
        /// Runs all analyzers over the rules.
        /// </summary>
        Task StartAnalysis(CancellationToken cancellationToken, AnalysisStartOptions options = AnalysisStartOptions.None);
    }
}
