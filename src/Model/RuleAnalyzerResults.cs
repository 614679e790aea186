using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyFirewall.Model.Enums;
using WindowsFirewallHelper;

namespace EasyFirewall.Model
{
    /// <summary>
    /// Resolves the problems of the given rules.
    /// </summary>
    public delegate Task<RuleAnalyzerResolutionResult> RuleResolutionAction(IEnumerable<IFirewallRule> rules, CancellationToken token);

    /// <summary>
    /// The outcome of a problem resolution.
    /// </summary>
    public class RuleAnalyzerResolutionResult
    {
        /// <summary>
        /// How the run ended.
        /// </summary>
        public RuleListAnalyzerState State { get; }

        /// <summary>
        /// The exception of a failed run, else null.
        /// </summary>
        public Exception Error { get; }

        /// <summary>
        /// Creates the result.
        /// </summary>
        public RuleAnalyzerResolutionResult(RuleListAnalyzerState state, Exception error)
        {
            State = state;
            Error = error;
        }
    }

    /// <summary>
    /// The outcome of an analysis: its state and the rules found.
    /// </summary>
    public class RuleAnalyzerAnalysisResult : RuleAnalyzerResolutionResult
    {
        /// <summary>
        /// The rules with the problem.
        /// </summary>
        public IEnumerable<IFirewallRule> AffectedRules { get; }

        /// <summary>
        /// Creates the result.
        /// </summary>
        public RuleAnalyzerAnalysisResult(RuleListAnalyzerState state, List<IFirewallRule> affectedRules, Exception error)
            : base(state, error)
        {
            AffectedRules = affectedRules;
        }
    }
}
