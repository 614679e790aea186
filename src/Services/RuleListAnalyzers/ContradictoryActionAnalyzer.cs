/*
 * Flags rules that match on every compared property but disagree on their action. Rules are
 * grouped by a hash of their application, direction, enabled state, addresses, ports, port type,
 * profiles, protocol, scope and service name. Action is not among these, so rules that differ only
 * by action fall into one group. Every rule in a group with more than one distinct action is
 * reported.
 */
using AbLog.Commons.Interfaces;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using WindowsFirewallHelper;

namespace EasyFirewall.Services.RuleListAnalyzers
{
    public class ContradictoryActionAnalyzer : BaseRuleAnalyzer
    {
        public override AnalysisProblemType ProblemType => AnalysisProblemType.ContradictoryActions;

        public ContradictoryActionAnalyzer(IAbLog log) : base(log)
        {

        }

        protected override RuleListAnalyzerState StartAnalysisInternal(IEnumerable<IFirewallRule> rules, ICollection<IFirewallRule> affectedRules, CancellationToken cancellationToken)
        {
            var ruleHashTable = new Dictionary<int, ICollection<IFirewallRule>>();
            foreach (var rule in rules)
            {
                // Cancelling returns before any rule is added to the affected list.
                if (cancellationToken.IsCancellationRequested)
                    return RuleListAnalyzerState.Cancelled;
                // Rules that do not expose property hashing are left out of every group and never
                // reported.
                if (rule is IObjectIdentity<FirewallRuleProperty> idObj)
                {
                    var hash = idObj.GetPropertyHashCode(FirewallRuleProperty.ApplicationName | FirewallRuleProperty.Direction | FirewallRuleProperty.IsEnabled | FirewallRuleProperty.LocalAddresses
                                                       | FirewallRuleProperty.LocalPorts | FirewallRuleProperty.LocalPortType | FirewallRuleProperty.Profiles | FirewallRuleProperty.Protocol | FirewallRuleProperty.RemoteAddresses
                                                       | FirewallRuleProperty.RemotePorts | FirewallRuleProperty.Scope | FirewallRuleProperty.ServiceName);

                    if (!ruleHashTable.TryGetValue(hash, out var group))
                    {
                        group = new List<IFirewallRule>();
                        ruleHashTable.Add(hash, group);
                    }
                    group.Add(rule);
                }
            }


            // For example, an allow rule and a block rule for the same program and port share a
            // hash. They form a group of two with two distinct actions, so both are added. Two
            // allow rules form a group with one action and are not added.
            var contradictoryGroups = ruleHashTable.Where(kvp => kvp.Value.Count > 1 && CountDistinct(kvp.Value, r => r.Action) > 1).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            affectedRules.AddRange(contradictoryGroups.SelectMany(kvp => kvp.Value));

            return RuleListAnalyzerState.Success;
        }

        private static int CountDistinct<T, TResult>(IEnumerable<T> list, System.Func<T, TResult> selector) => list.Select(selector).Distinct().Count();
    }
}
