// Stand-in for the WindowsFirewallHelper library: the entry point to an in-memory firewall.
namespace WindowsFirewallHelper
{
    /// <summary>
    /// Gives access to the firewall of this process.
    /// </summary>
    public static class FirewallManager
    {
        /// <summary>
        /// The one firewall instance.
        /// </summary>
        public static Firewall Instance { get; } = new Firewall();
    }
}
