/*
 * Finds firewall rules that duplicate each other. Each rule is reduced to a hash over a fixed set
 * of its properties, and rules are bucketed by that hash. Every rule in a bucket with more than
 * one member is reported, so the first copy is reported along with the later ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AbLog.Commons.Interfaces;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using EasyFirewall.ViewModel.ViewModels;
using WindowsFirewallHelper;

namespace EasyFirewall.Services.RuleListAnalyzers
{
    public class DuplicateAnalyzer : BaseRuleAnalyzer
    {
        public override AnalysisProblemType ProblemType => AnalysisProblemType.DuplicateRules;

        public DuplicateAnalyzer(IAbLog log) : base(log)
        {
        }

        /// <summary>
        /// The hash covers action, application, direction, both names, the enabled flag, addresses,
        /// ports, port type, profiles, protocol, scope and service. Rules that differ in any of
        /// these land in different groups. Rules without this identity interface fall back to the
        /// base criterion.
        /// </summary>
        public override object GetResultGroupCriterion(IFirewallRule rule)
        {
            if (rule is IObjectIdentity<FirewallRuleProperty> firewallRule)
            {
                return firewallRule.GetPropertyHashCode(
                    FirewallRuleProperty.Action
                    | FirewallRuleProperty.ApplicationName
                    | FirewallRuleProperty.Direction
                    | FirewallRuleProperty.FriendlyName
                    | FirewallRuleProperty.IsEnabled
                    | FirewallRuleProperty.LocalAddresses
                    | FirewallRuleProperty.LocalPorts
                    | FirewallRuleProperty.LocalPortType
                    | FirewallRuleProperty.Name
                    | FirewallRuleProperty.Profiles
                    | FirewallRuleProperty.Protocol
                    | FirewallRuleProperty.RemoteAddresses
                    | FirewallRuleProperty.RemotePorts
                    | FirewallRuleProperty.Scope
                    | FirewallRuleProperty.ServiceName);
            }

            return base.GetResultGroupCriterion(rule);
        }

        protected override RuleListAnalyzerState StartAnalysisInternal(IEnumerable<IFirewallRule> rules, ICollection<IFirewallRule> affectedRules, CancellationToken cancellationToken)
        {
            Dictionary<int, ICollection<IFirewallRule>> resultDict = new Dictionary<int, ICollection<IFirewallRule>>();

            foreach (IFirewallRule rule in rules)
            {
                // Nothing is added to affectedRules before the loop ends, so a cancelled run
                // reports no rules.
                if (cancellationToken.IsCancellationRequested)
                {
                    return RuleListAnalyzerState.Cancelled;
                }

                // The criterion is unboxed as an int to serve as the bucket key.
                int resultGroup = (int) GetResultGroupCriterion(rule);
                if (!resultDict.TryGetValue(resultGroup, out ICollection<IFirewallRule> duplicateGroup))
                {
                    duplicateGroup = new List<IFirewallRule>();
                    resultDict.Add(resultGroup, duplicateGroup);
                }

                duplicateGroup.Add(rule);
            }

            // Example: R1 and R2 share hash h1 and R3 has h3, giving {h1: [R1, R2], h3: [R3]};
            // only R1 and R2 are added.
            IEnumerable<KeyValuePair<int, ICollection<IFirewallRule>>> results = resultDict.Where(kvp => kvp.Value.Count > 1);
            affectedRules.AddRange(results.SelectMany(kvp => kvp.Value));

            return RuleListAnalyzerState.Success;
        }
    }
}
