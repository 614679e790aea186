/*
 * Runs every registered rule analyzer over the current firewall rules and keeps the combined
 * findings. StartAnalysis can refresh the rules first, then awaits each analyzer in turn and turns
 * every affected rule into an entry through the injected factory. The new entries replace the
 * stored list under a lock. An AnalysisResultsChanged message is published when the hash of rule
 * ids differs from the previous run and the caller asked for notification. A cancelled run returns
 * before that step and leaves the earlier results in place.
 */
using AbLog.Commons.Interfaces;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsFirewallHelper;

namespace EasyFirewall.Services
{
    public class RuleAnalysisResultProvider : IAnalysisResultProvider
    {
        private readonly IEnumerable<IRuleListAnalyzer> _analyzers;
        private readonly Func<IFirewallRuleEx, IRuleListAnalyzer, AnalysisResultEntryViewModel> _entryFactory;
        private readonly IFirewallRuleProvider _ruleProvider;
        private readonly IMessageHub _messageHub;
        private readonly IAbLog _log;
        /// <summary>
        /// Hash of the rule ids from the last completed run. It is null until the first run, so the
        /// first notifying run always publishes, even with no results.
        /// </summary>
        private int? _previousResultHash;

        public IEnumerable<AnalysisResultEntryViewModel> LatestResults
        {
            // Returns a copy taken under the lock, so callers can enumerate it while a later run
            // replaces the stored list.
            get { lock (_resultsLock) return _results.ToList(); }
        }

        private readonly List<AnalysisResultEntryViewModel> _results = new List<AnalysisResultEntryViewModel>();
        private readonly object _resultsLock = new object();

        public RuleAnalysisResultProvider(IEnumerable<IRuleListAnalyzer> analyzers, Func<IFirewallRuleEx, IRuleListAnalyzer, AnalysisResultEntryViewModel> entryFactory, IFirewallRuleProvider ruleProvider, IMessageHub messageHub, IAbLog log)
        {
            _analyzers = analyzers;
            _entryFactory = entryFactory;
            _ruleProvider = ruleProvider;
            _messageHub = messageHub;
            _log = log;
        }
        public async Task StartAnalysis(CancellationToken cancellationToken, AnalysisStartOptions options = AnalysisStartOptions.None)
        {
            if (options.HasFlag(AnalysisStartOptions.ForceRefetchRules))
            {
                _log?.Info("Refetching rules for analysis...");
                _ruleProvider.RefreshRules(true);
            }

            var allRules = _ruleProvider.FirewallRules;

            // Run analysis for all analyzers
            _log?.Info("Starting to run rule analyzers...");
            var localResults = new List<AnalysisResultEntryViewModel>();
            foreach (var analyzer in _analyzers)
            {
                // Checked before each analyzer. On cancellation the entries gathered so far are
                // dropped and nothing stored changes.
                if (cancellationToken.IsCancellationRequested)
                    return;

                var result = await analyzer.StartAnalysis(allRules, cancellationToken);
                if (result.AffectedRules.Any())
                {
                    // Each affected rule gives one entry tied to the analyzer that found it, so a
                    // rule reported by two analyzers appears twice.
                    var entries = result.AffectedRules.Select(r => _entryFactory(r as IFirewallRuleEx, analyzer));
                    localResults.AddRange(entries);
                }
            }
            _log?.Info("Finished rule analysis.");

            if (cancellationToken.IsCancellationRequested)
                return;

            // Publish the result of what changed between this and the last analysis results
            lock (_resultsLock)
            {
                // Results are replaced in one locked step, so a run never mixes with an earlier
                // one. LatestResults and the published message get copies taken under the lock.
                _results.Clear();
                _results.AddRange(localResults);

                var currentHash = _results.Select(e => e.Rule.UniqueId).GetSequenceHashCode();
                if (_previousResultHash != currentHash && options.HasFlag(AnalysisStartOptions.NotifyOnChangedResults))
                {
                    _log?.Info("Publishing notification about changed analysis results...");
                    _messageHub.Publish(new AnalysisResultsChanged(_results.ToList()));
                }
                // Updated on every run, even without the notify flag, so a later notifying run
                // publishes only if its results differ from the most recent run.
                _previousResultHash = currentHash;
            }
        }
    }
}
