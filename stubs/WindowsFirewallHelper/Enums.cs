// Stand-in for the WindowsFirewallHelper library: the enums of rules and profiles.
using System;

namespace WindowsFirewallHelper
{
    /// <summary>What a rule does with matching traffic.</summary>
    public enum FirewallAction
    {
        /// <summary>Drop the traffic.</summary>
        Block,
        /// <summary>Let the traffic through.</summary>
        Allow
    }

    /// <summary>The traffic direction(s) of a rule.</summary>
    [Flags]
    public enum FirewallDirection
    {
        /// <summary>Incoming traffic.</summary>
        Inbound = 1,
        /// <summary>Outgoing traffic.</summary>
        Outbound = 2
    }

    /// <summary>Firewall profiles.</summary>
    [Flags]
    public enum FirewallProfiles
    {
        /// <summary>Domain network.</summary>
        Domain = 1,
        /// <summary>Private network.</summary>
        Private = 2,
        /// <summary>Public network.</summary>
        Public = 4
    }

    /// <summary>The remote scope of a rule.</summary>
    public enum FirewallScope
    {
        /// <summary>Any remote address.</summary>
        All,
        /// <summary>The local subnet only.</summary>
        LocalSubnet,
        /// <summary>The listed remote addresses.</summary>
        Specific
    }

    /// <summary>The kind of local ports of a rule.</summary>
    public enum FirewallPortType
    {
        /// <summary>All ports; the default, which AddAsNew leaves to follow from the ports.</summary>
        All,
        /// <summary>Not known.</summary>
        Undefined,
        /// <summary>Port numbers read from the rule.</summary>
        Normal,
        /// <summary>Dynamic RPC ports.</summary>
        Dynamic,
        /// <summary>The RPC endpoint mapper.</summary>
        RPCEPMap,
        /// <summary>IP over HTTPS.</summary>
        IPHTTPS,
        /// <summary>Teredo.</summary>
        Teredo,
        /// <summary>Edge traversal.</summary>
        Ply2Disc,
        /// <summary>The listed port numbers.</summary>
        Specific
    }

    /// <summary>Kinds of network interfaces.</summary>
    [Flags]
    public enum NetworkInterfaceTypes
    {
        /// <summary>Remote access.</summary>
        RemoteAccess = 1,
        /// <summary>Wireless.</summary>
        Wireless = 2,
        /// <summary>Wired LAN.</summary>
        Lan = 4
    }
}
