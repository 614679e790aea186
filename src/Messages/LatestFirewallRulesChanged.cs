using System.Collections.Generic;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the latest rules or the new rules among them have changed.
    /// </summary>
    public class LatestFirewallRulesChanged
    {
        /// <summary>
        /// The latest rules.
        /// </summary>
        public IEnumerable<FirewallRuleViewModel> LatestRules { get; }

        /// <summary>
        /// The rules found new by the latest check.
        /// </summary>
        public IEnumerable<FirewallRuleViewModel> NewRules { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public LatestFirewallRulesChanged(IEnumerable<FirewallRuleViewModel> latestRules, IEnumerable<FirewallRuleViewModel> newRules)
        {
            LatestRules = latestRules;
            NewRules = newRules;
        }
    }
}
