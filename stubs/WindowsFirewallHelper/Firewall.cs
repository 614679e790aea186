// Stand-in for the WindowsFirewallHelper library: an in-memory firewall with a rule list and one active profile.
using System.Collections.Generic;
using WindowsFirewallHelper.FirewallRules;

namespace WindowsFirewallHelper
{
    /// <summary>
    /// An in-memory firewall: its rules and its active profile.
    /// </summary>
    public class Firewall
    {
        private readonly FirewallProfile _activeProfile = new FirewallProfile(FirewallProfiles.Private);

        /// <summary>
        /// The rules of the firewall; adding or removing here adds or removes the rule.
        /// </summary>
        public ICollection<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

        /// <summary>
        /// Returns the currently active profile.
        /// </summary>
        public FirewallProfile GetActiveProfile()
        {
            return _activeProfile;
        }

        /// <summary>
        /// Creates a new rule for an application; it is not added to <see cref="Rules"/>.
        /// </summary>
        public IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string applicationPath, FirewallProtocol protocol)
        {
            return new StandardFirewallRule(name, profiles)
            {
                Action = action,
                ApplicationName = applicationPath,
                Protocol = protocol
            };
        }
    }
}
