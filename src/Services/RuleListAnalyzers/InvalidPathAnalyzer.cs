/*
 * Reports rules whose application path names no existing file once environment variables are
 * expanded. It also offers a resolution, registered in the constructor under a translation key.
 * That resolution groups the given rules by expanded path and asks the file selector once per
 * group. It then writes the chosen file into every rule of that group and saves each rule through
 * the rule helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AbLog.Commons.Interfaces;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using WindowsFirewallHelper;

namespace EasyFirewall.Services.RuleListAnalyzers
{
    public class InvalidPathAnalyzer : BaseRuleAnalyzer
    {
        private readonly IFirewallRuleHelper _ruleHelper;
        private readonly IFileSelector _fileSelector;

        public override AnalysisProblemType ProblemType => AnalysisProblemType.InvalidApplicationPath;

        public override bool DeleteAllIsSafe => true;

        public InvalidPathAnalyzer(IFirewallRuleHelper ruleHelper, IFileSelector fileSelector, IAbLog log)
            : base(log)
        {
            _ruleHelper = ruleHelper;
            _fileSelector = fileSelector;

            RegisterResolutionAction("EasyFirewall.RuleAnalyzers.InvalidPaths.Actions.SelectTarget", SelectNewTargets);
        }

        protected override RuleListAnalyzerState StartAnalysisInternal(IEnumerable<IFirewallRule> rules, ICollection<IFirewallRule> affectedRules, CancellationToken cancellationToken)
        {
            foreach (IFirewallRule rule in rules)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return RuleListAnalyzerState.Cancelled;
                }

                // The path is expanded so that values like %SystemRoot%\... can be checked on
                // disk. Variables that cannot be resolved stay as literal text, so the file is not
                // found and the rule is reported. A rule with no application name (a port or
                // service rule) names no file to check.
                if (rule.ApplicationName == null)
                    continue;
                string expandedPath = Environment.ExpandEnvironmentVariables(rule.ApplicationName);
                if (!File.Exists(expandedPath))
                {
                    // Rules are added as they are found, so a run cancelled midway leaves the
                    // rules found so far in affectedRules.
                    affectedRules.Add(rule);
                }
            }

            return RuleListAnalyzerState.Success;
        }

        internal RuleListAnalyzerState SelectNewTargets(IEnumerable<IFirewallRule> rules, CancellationToken cancellationToken)
        {
            // Because the key is the expanded, lower-cased path, %SystemRoot%\app.exe and
            // C:\WINDOWS\app.exe share a group when SystemRoot is C:\Windows. The user is then
            // asked only once for both.
            IEnumerable<IGrouping<string, IFirewallRule>> groups = rules.GroupBy(r => Environment.ExpandEnvironmentVariables(r.ApplicationName).ToLower());
            foreach (IGrouping<string, IFirewallRule> resultGroup in groups)
            {
                // Cancellation is checked between groups, so groups already saved keep their new
                // target.
                if (cancellationToken.IsCancellationRequested)
                {
                    return RuleListAnalyzerState.Cancelled;
                }

                string fullPath = Environment.ExpandEnvironmentVariables(resultGroup.First().ApplicationName);
                // Quotes each friendly name and drops repeats, so "Web", "Web", "Mail" becomes
                // "Web", "Mail". This list and the expanded current path are handed to the
                // selector.
                string ruleNames = string.Join(", ", resultGroup.Select(r => "\"" + r.FriendlyName + "\"").Distinct());

                string selectedFile = _fileSelector.SelectFile(
                    "EasyFirewall.RuleAnalyzers.InvalidPaths.Actions.SelectTarget.Title",
                    "EasyFirewall.RuleAnalyzers.InvalidPaths.Actions.SelectTarget.FilterName",
                    fullPath,
                    null,
                    ruleNames);

                // A null selection leaves that group's rules untouched and moves on to the next
                // path.
                if (selectedFile != null)
                {
                    foreach (IFirewallRule rule in resultGroup)
                    {
                        // The chosen path is stored exactly as returned, without environment
                        // variables.
                        rule.ApplicationName = selectedFile;
                        _ruleHelper.SaveModifiedRule(rule);
                    }
                }
            }

            return RuleListAnalyzerState.Success;
        }
    }
}
