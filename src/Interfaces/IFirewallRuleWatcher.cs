using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Watches the firewall for new or loosened rules.
    /// </summary>
    public interface IFirewallRuleWatcher
    {
        /// <summary>
        /// The rules found by the latest check.
        /// </summary>
        IEnumerable<FirewallRuleViewModel> LatestRules { get; }

        /// <summary>
        /// Checks the rules periodically until the token is cancelled.
        /// </summary>
        Task StartMonitoring(CancellationToken cancellationToken);

        /// <summary>
        /// Accepts the given new rules, so they are no longer reported as recent.
        /// </summary>
        void AcknowledgeNewRules(IEnumerable<FirewallRuleViewModel> rules);

        /// <summary>
        /// Declines the given new rules by switching them to block.
        /// </summary>
        void DeclineNewRules(IEnumerable<FirewallRuleViewModel> rules);
    }
}
