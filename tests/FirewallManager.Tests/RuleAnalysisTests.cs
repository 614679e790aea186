using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AbLog;
using Easy.MessageHub;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Messages;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services;
using EasyFirewall.Services.RuleListAnalyzers;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// Adds application rules to the in-memory firewall and removes them again when disposed.
    /// </summary>
    public sealed class TestRules : IDisposable
    {
        private readonly List<IFirewallRule> _added = new List<IFirewallRule>();

        /// <summary>
        /// A file that exists, so rules pointing at it have a valid path.
        /// </summary>
        public string ExistingPath { get; } = typeof(TestRules).Assembly.Location;

        /// <summary>
        /// Creates a rule the way the program does and adds it to the firewall.
        /// </summary>
        public IFirewallRule Add(string name, string path, FirewallAction action = FirewallAction.Allow, FirewallProtocol protocol = null)
        {
            var firewall = WindowsFirewallHelper.FirewallManager.Instance;
            var rule = firewall.CreateApplicationRule(FirewallProfiles.Private, name, action, path, protocol ?? FirewallProtocol.TCP);
            firewall.Rules.Add(rule);
            _added.Add(rule);
            return rule;
        }

        /// <summary>
        /// Removes the added rules from the firewall.
        /// </summary>
        public void Dispose()
        {
            foreach (var rule in _added)
                WindowsFirewallHelper.FirewallManager.Instance.Rules.Remove(rule);
        }
    }

    /// <summary>
    /// The rule analysis: RuleAnalysisResultProvider over FirewallRuleProviderService and the three
    /// analyzers, on rules of the in-memory firewall (read there since WMI is absent).
    /// </summary>
    [Collection("Firewall")]
    public sealed class RuleAnalysisTests : IDisposable
    {
        private readonly TestRules _rules = new TestRules();
        private readonly TraceLog _log = new TraceLog();
        private readonly MessageHub _hub = new MessageHub();
        private readonly FirewallRuleProviderService _ruleProvider;
        private readonly RuleAnalysisResultProvider _analysis;

        /// <summary>
        /// Joins the provider, analyzers and entry factory as the program does.
        /// </summary>
        public RuleAnalysisTests()
        {
            _ruleProvider = new FirewallRuleProviderService(_log);
            var analyzers = new IRuleListAnalyzer[]
            {
                new DuplicateAnalyzer(_log),
                new ContradictoryActionAnalyzer(_log),
                new InvalidPathAnalyzer(new EasyFirewallRuleHelper(_log), new AnsweringFileSelector(null), _log),
            };
            _analysis = new RuleAnalysisResultProvider(analyzers, (rule, analyzer) => new AnalysisResultEntryViewModel(rule, analyzer, _hub, _log), _ruleProvider, _hub, _log);
        }

        /// <summary>
        /// Removes the test's rules.
        /// </summary>
        public void Dispose() => _rules.Dispose();

        /// <summary>
        /// Each analyzer reports its rules; disabled, "System" and default rules are left out.
        /// </summary>
        [Fact]
        public async Task FindsDuplicatesContradictionsAndInvalidPaths_LeavesOutDisabledSystemAndDefaultRules()
        {
            var path = _rules.ExistingPath;
            _rules.Add("RA dup", path);
            _rules.Add("RA dup", path);
            _rules.Add("RA allow", path, FirewallAction.Allow, FirewallProtocol.UDP);
            _rules.Add("RA block", path, FirewallAction.Block, FirewallProtocol.UDP);
            _rules.Add("RA missing", "/nonexistent/ra-missing.exe");
            // Each of these three would be reported if it took part.
            _rules.Add("RA dup", path).IsEnable = false;
            _rules.Add("RA system", "System");
            _rules.Add("RA default", "/nonexistent/ra-default.exe");
            // Only the WMI read marks default rules, so the provider's (analysed) rule is marked here.
            var defaultRule = _ruleProvider.FirewallRules.Single(r => r.Name == "RA default");
            typeof(FirewallRuleViewModel).GetProperty(nameof(FirewallRuleViewModel.IsDefaultRule)).SetValue(defaultRule, true);

            await _analysis.StartAnalysis(CancellationToken.None);

            var found = _analysis.LatestResults.Where(e => e.Rule.Name.StartsWith("RA "))
                .Select(e => $"{e.Analyzer.ProblemType}:{e.Rule.Name}").OrderBy(s => s, StringComparer.Ordinal);
            Assert.Equal(new[]
            {
                "ContradictoryActions:RA allow", "ContradictoryActions:RA block",
                "DuplicateRules:RA dup", "DuplicateRules:RA dup",
                "InvalidApplicationPath:RA missing",
            }, found);
        }

        /// <summary>
        /// AnalysisResultsChanged goes out once per change of the results, and only when asked for.
        /// </summary>
        [Fact]
        public async Task PublishesChangedResultsOnlyWhenTheyChangedAndNotifyingIsAsked()
        {
            var published = new List<AnalysisResultsChanged>();
            _hub.Subscribe<AnalysisResultsChanged>(published.Add);
            const AnalysisStartOptions notify = AnalysisStartOptions.ForceRefetchRules | AnalysisStartOptions.NotifyOnChangedResults;
            _rules.Add("RA missing 1", "/nonexistent/ra-1.exe");

            await _analysis.StartAnalysis(CancellationToken.None, AnalysisStartOptions.ForceRefetchRules);
            await _analysis.StartAnalysis(CancellationToken.None, notify);
            Assert.Empty(published);
            // What a consumer holds is not refilled by a later run.
            var earlierResults = _analysis.LatestResults;

            _rules.Add("RA missing 2", "/nonexistent/ra-2.exe");
            await _analysis.StartAnalysis(CancellationToken.None, notify);
            await _analysis.StartAnalysis(CancellationToken.None, notify);

            Assert.Equal(2, Assert.Single(published).CurrentResults.Count(e => e.Rule.Name.StartsWith("RA ")));
            Assert.Equal(1, earlierResults.Count(e => e.Rule.Name.StartsWith("RA ")));
        }

        /// <summary>
        /// An acknowledged summary is stored by the hash of its rules' IDs, which must be the same
        /// in every run, so a string hash that changes per process fails here.
        /// </summary>
        [Fact]
        public void HashOfTheSameRuleIds_IsTheSameInEveryRun()
        {
            Assert.Equal(902633586, new[] { "{rule-1}", "{rule-2}" }.GetSequenceHashCode());
        }
    }
}
