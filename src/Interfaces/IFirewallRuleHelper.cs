using System.Collections.Generic;
using WindowsFirewallHelper;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Reads, changes and deletes firewall rules.
    /// </summary>
    public interface IFirewallRuleHelper
    {
        /// <summary>
        /// All profiles a rule can apply to.
        /// </summary>
        FirewallProfiles AllValidProfiles { get; }

        /// <summary>
        /// The protocols this tool can edit.
        /// </summary>
        ISet<FirewallProtocol> SupportedProtocols { get; }

        /// <summary>
        /// Deletes the rule from the firewall.
        /// </summary>
        void DeleteRule(IFirewallRule rule);

        /// <summary>
        /// Reads the firewall rules.
        /// </summary>
        IEnumerable<IFirewallRule> GetFirewallRules(bool ignoreApplicationNameNull = false);

        /// <summary>
        /// The IDs of the rules Windows ships by default.
        /// </summary>
        ISet<string> GetWindowsDefaultFirewallRuleIds();

        /// <summary>
        /// Sets the rule's action to allow or block.
        /// </summary>
        void ModifyAction(bool allow, IFirewallRule rule);

        /// <summary>
        /// Writes the changed rule back to the firewall.
        /// </summary>
        void SaveModifiedRule(IFirewallRule rule);

        /// <summary>
        /// Whether the rule uses only conditions this tool can edit.
        /// </summary>
        bool UsesOnlySupportedConditions(IFirewallRule rule);
    }
}
