using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using WindowsFirewallHelper;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Finds one kind of problem in a list of rules and may offer ways to resolve it.
    /// </summary>
    public interface IRuleListAnalyzer
    {
        /// <summary>
        /// The kind of problem this analyzer finds.
        /// </summary>
        AnalysisProblemType ProblemType { get; }

        /// <summary>
        /// Whether the analyzer offers a resolution action.
        /// </summary>
        bool AllowsCorrection { get; }

        /// <summary>
        /// Whether deleting all affected rules of a group is safe.
        /// </summary>
        bool DeleteAllIsSafe { get; }

        /// <summary>
        /// The resolution actions, keyed by their caption resource key.
        /// </summary>
        IReadOnlyDictionary<string, RuleResolutionAction> ResolutionActions { get; }

        /// <summary>
        /// The value by which results for the rule are grouped.
        /// </summary>
        object GetResultGroupCriterion(IFirewallRule rule);

        /// <summary>
        /// Analyzes the rules.
        /// </summary>
        Task<RuleAnalyzerAnalysisResult> StartAnalysis(IEnumerable<IFirewallRule> rules, CancellationToken cancellationToken);
    }
}
