/*
 * Base for rule analyzers that runs the subclass check on the thread pool and packages its
 * outcome. StartAnalysis narrows the rule list and hands it, with an empty list for affected
 * rules, to StartAnalysisInternal. It returns the state, that list and any caught exception as one
 * result. Subclasses may call RegisterResolutionAction to add named fixes. Each fix is wrapped so
 * that it also runs on the thread pool, logs, and turns an exception into the Error state instead
 * of throwing.
 */
using AbLog.Commons.Interfaces;
using EasyFirewall.Interfaces;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsFirewallHelper;

namespace EasyFirewall.Services.RuleListAnalyzers
{
    public abstract class BaseRuleAnalyzer : IRuleListAnalyzer
    {
        /// <summary>
        /// Keyed by caption resource key; AllowsCorrection becomes true once any entry exists.
        /// </summary>
        private readonly Dictionary<string, RuleResolutionAction> _resolutionActions = new Dictionary<string, RuleResolutionAction>();

        protected readonly IAbLog _log;
        public abstract AnalysisProblemType ProblemType { get; }
        protected abstract RuleListAnalyzerState StartAnalysisInternal(IEnumerable<IFirewallRule> rules, ICollection<IFirewallRule> affectedRules, CancellationToken cancellationToken);
        /// <summary>
        /// False unless a subclass overrides it.
        /// </summary>
        public virtual bool DeleteAllIsSafe => false;

        public bool AllowsCorrection => _resolutionActions.Any();

        public IReadOnlyDictionary<string, RuleResolutionAction> ResolutionActions => _resolutionActions;
        protected BaseRuleAnalyzer(IAbLog log)
        {
            _log = log;
        }

        public async Task<RuleAnalyzerAnalysisResult> StartAnalysis(IEnumerable<IFirewallRule> rules, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                RuleListAnalyzerState runState = RuleListAnalyzerState.Unknown;
                Exception analysisException = null;
                // Passed to the subclass to fill. It is returned even after an exception, holding
                // whatever was added before the failure.
                var affectedRules = new List<IFirewallRule>();
                try
                {
                    // Only enabled, non-default rules take part, and those whose application name
                    // is "System" are skipped. A rule that is not IFirewallRuleEx is dropped; one
                    // with no application name (a port or service rule) takes part.
                    rules = rules.Where(r => r.IsEnable && !string.Equals(r.ApplicationName, "System", StringComparison.OrdinalIgnoreCase) && r is IFirewallRuleEx ex && !ex.IsDefaultRule);
                    runState = StartAnalysisInternal(rules, affectedRules, cancellationToken);
                }
                catch (Exception ex)
                {
                    _log?.Error($"[{GetType().Name}] Error analyzing rules.", ex);
                    // Any exception becomes the Error state, and the exception is carried in the
                    // result rather than thrown to the caller.
                    runState = RuleListAnalyzerState.Error;
                    analysisException = ex;
                }
                return new RuleAnalyzerAnalysisResult(runState, affectedRules, analysisException);
            });
        }
        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual object GetResultGroupCriterion(IFirewallRule rule)
        {
            return null;
        }


        protected delegate RuleListAnalyzerState RuleProcessor(IEnumerable<IFirewallRule> rules, CancellationToken cancellationToken);
        protected void RegisterResolutionAction(string captionResKey, RuleProcessor ruleProcessor)
        {
            // Dictionary.Add throws if the same caption key is registered twice. The stored
            // delegate awaits ResolveProblems, so the processor runs on the thread pool.
            _resolutionActions.Add(captionResKey, async (rules, token) => await ResolveProblems(ruleProcessor, rules, token));
        }
        private async Task<RuleAnalyzerResolutionResult> ResolveProblems(RuleProcessor ruleProcessor, IEnumerable<IFirewallRule> rules, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                RuleListAnalyzerState runState = RuleListAnalyzerState.Unknown;
                Exception analysisException = null;
                try
                {
                    _log?.Info($"[{GetType().Name}] Starting problem resolution...");
                    // The processor gets the rules exactly as passed in, without the filtering
                    // that StartAnalysis applies.
                    runState = ruleProcessor.Invoke(rules, cancellationToken);
                    _log?.Info($"[{GetType().Name}] Finished problem resolution.");
                }
                catch (Exception ex)
                {
                    _log?.Error($"[{GetType().Name}] Error resolving rule issue", ex);
                    runState = RuleListAnalyzerState.Error;
                    analysisException = ex;
                }
                return new RuleAnalyzerResolutionResult(runState, analysisException);
            });
        }
    }
}
