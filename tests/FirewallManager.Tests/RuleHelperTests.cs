using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AbLog;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using EasyFirewall.Services;
using EasyFirewall.Services.RuleListAnalyzers;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;
using Xunit;

namespace FirewallManager.Tests
{
    /// <summary>
    /// The test's answer to a file dialog: always the same path; records the paths it was shown.
    /// </summary>
    public sealed class AnsweringFileSelector : IFileSelector
    {
        private readonly string _answer;

        /// <summary>
        /// The previous paths of the dialogs asked for, in order.
        /// </summary>
        public List<string> PreviousPaths { get; } = new List<string>();

        /// <summary>
        /// Creates a selector answering <paramref name="answer"/>.
        /// </summary>
        public AnsweringFileSelector(string answer)
        {
            _answer = answer;
        }

        /// <inheritdoc/>
        public string SelectFile(string titleResKey, string filterNameResKey, string previousFilePath = null, string extension = null, params object[] formatArgs)
        {
            PreviousPaths.Add(previousFilePath);
            return _answer;
        }
    }

    /// <summary>
    /// Rule changes through EasyFirewallRuleHelper and FirewallRuleHelper, and the invalid-path
    /// correction, on rules of the in-memory firewall.
    /// </summary>
    [Collection("Firewall")]
    public sealed class RuleHelperTests : IDisposable
    {
        private readonly TestRules _rules = new TestRules();
        private readonly TraceLog _log = new TraceLog();

        /// <summary>
        /// Removes the test's rules.
        /// </summary>
        public void Dispose() => _rules.Dispose();

        private List<FirewallRuleViewModel> Read(string name) => new FirewallRuleProviderService(_log).FirewallRules.Where(r => r.Name == name).ToList();

        /// <summary>
        /// Deleting a rule read from the firewall removes it there.
        /// </summary>
        [Fact]
        public void DeleteRule_RemovesTheRuleFromTheFirewall()
        {
            var rule = _rules.Add("RH delete", _rules.ExistingPath);

            new EasyFirewallRuleHelper(_log).DeleteRule(Read("RH delete").Single());

            Assert.DoesNotContain(rule, WindowsFirewallHelper.FirewallManager.Instance.Rules);
        }

        /// <summary>
        /// Declining a rule blocks both its view model and the firewall's rule.
        /// </summary>
        [Fact]
        public void Declining_BlocksTheViewModelAndTheFirewallRule()
        {
            var rule = _rules.Add("RH decline", _rules.ExistingPath, FirewallAction.Allow);
            var viewModel = Read("RH decline").Single();

            new EasyFirewallRuleHelper(_log).ModifyAction(false, viewModel);

            Assert.Equal(FirewallAction.Block, viewModel.Action);
            Assert.Equal(FirewallAction.Block, rule.Action);
        }

        /// <summary>
        /// A rule known only by its WMI id that WMI does not find cannot be deleted or declined.
        /// </summary>
        [Fact]
        public void DeleteAndDecline_OfARuleWmiDoesNotFind_Throw()
        {
            var helper = new EasyFirewallRuleHelper(_log);
            var viewModel = new FirewallRuleViewModel("RH wmi", FirewallProfiles.Private, "{no-such-id}", _log) { Action = FirewallAction.Allow };

            Assert.Equal("EasyFirewallException", Assert.ThrowsAny<Exception>(() => helper.DeleteRule(viewModel)).GetType().Name);
            Assert.Equal("EasyFirewallException", Assert.ThrowsAny<Exception>(() => helper.ModifyAction(false, viewModel)).GetType().Name);
        }

        /// <summary>
        /// The correction asks once per path (case aside) and gives every rule of it the chosen file;
        /// saving goes through WMI only, so here the firewall's rules keep their old paths.
        /// </summary>
        [Fact]
        public async Task InvalidPathCorrection_SetsTheSelectedFileOnEachRuleOfThePath()
        {
            var upper = _rules.Add("RH moved", "/nonexistent/RH-App.exe");
            var lower = _rules.Add("RH moved", "/nonexistent/rh-app.exe");
            var selector = new AnsweringFileSelector(_rules.ExistingPath);
            var analyzer = new InvalidPathAnalyzer(new EasyFirewallRuleHelper(_log), selector, _log);
            var viewModels = Read("RH moved");

            var result = await analyzer.ResolutionActions.Single().Value(viewModels, CancellationToken.None);

            Assert.Equal(RuleListAnalyzerState.Success, result.State);
            Assert.Equal(new[] { "/nonexistent/RH-App.exe" }, selector.PreviousPaths);
            Assert.All(viewModels, vm => Assert.Equal(_rules.ExistingPath, vm.ApplicationName));
            Assert.Equal("/nonexistent/RH-App.exe", upper.ApplicationName);
            Assert.Equal("/nonexistent/rh-app.exe", lower.ApplicationName);
        }
    }
}
