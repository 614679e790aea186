// Stand-in for the WindowsFirewallHelper library: the shape of a firewall rule.
namespace WindowsFirewallHelper
{
    /// <summary>
    /// A firewall rule.
    /// </summary>
    public interface IFirewallRule
    {
        /// <summary>Allow or block.</summary>
        FirewallAction Action { get; set; }

        /// <summary>The path of the application the rule applies to.</summary>
        string ApplicationName { get; set; }

        /// <summary>Inbound or outbound.</summary>
        FirewallDirection Direction { get; set; }

        /// <summary>The name shown to the user.</summary>
        string FriendlyName { get; }

        /// <summary>Whether the rule is enabled.</summary>
        bool IsEnable { get; set; }

        /// <summary>The local addresses the rule applies to.</summary>
        IAddress[] LocalAddresses { get; set; }

        /// <summary>The local ports the rule applies to.</summary>
        ushort[] LocalPorts { get; set; }

        /// <summary>The kind of local ports.</summary>
        FirewallPortType LocalPortType { get; set; }

        /// <summary>The rule's name.</summary>
        string Name { get; set; }

        /// <summary>The profiles the rule applies to.</summary>
        FirewallProfiles Profiles { get; }

        /// <summary>The protocol the rule applies to.</summary>
        FirewallProtocol Protocol { get; set; }

        /// <summary>The remote addresses the rule applies to.</summary>
        IAddress[] RemoteAddresses { get; set; }

        /// <summary>The remote ports the rule applies to.</summary>
        ushort[] RemotePorts { get; set; }

        /// <summary>The remote scope of the rule.</summary>
        FirewallScope Scope { get; set; }

        /// <summary>The service the rule applies to.</summary>
        string ServiceName { get; set; }
    }
}
