using System.Collections.Generic;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Provides the firewall rules as view models.
    /// </summary>
    public interface IFirewallRuleProvider
    {
        /// <summary>
        /// The rules read by the latest refresh.
        /// </summary>
        IEnumerable<FirewallRuleViewModel> FirewallRules { get; }

        /// <summary>
        /// Reads the rules from the firewall again.
        /// </summary>
        void RefreshRules(bool ignoreApplicationNameNull = true);
    }
}
