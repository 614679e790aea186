// Stand-in for the WindowsFirewallHelper library: the settings of one firewall profile, kept in memory.
namespace WindowsFirewallHelper
{
    /// <summary>
    /// One firewall profile with its on/off state and default actions.
    /// </summary>
    public class FirewallProfile
    {
        /// <summary>
        /// Creates an enabled profile that blocks inbound and allows outbound traffic by default.
        /// </summary>
        public FirewallProfile(FirewallProfiles type)
        {
            Type = type;
        }

        /// <summary>
        /// Which profile this is.
        /// </summary>
        public FirewallProfiles Type { get; }

        /// <summary>
        /// Whether the firewall is on for this profile.
        /// </summary>
        public bool Enable { get; set; } = true;

        /// <summary>
        /// The action for inbound traffic no rule matches.
        /// </summary>
        public FirewallAction DefaultInboundAction { get; set; } = FirewallAction.Block;

        /// <summary>
        /// The action for outbound traffic no rule matches.
        /// </summary>
        public FirewallAction DefaultOutboundAction { get; set; } = FirewallAction.Allow;
    }
}
