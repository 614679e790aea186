using System;

namespace EasyFirewall.Model.Enums
{
    /// <summary>
    /// Properties of a firewall rule, to choose which of them are hashed.
    /// </summary>
    [Flags]
    public enum FirewallRuleProperty
    {
        Action = 1,
        ApplicationName = 1 << 1,
        Direction = 1 << 2,
        FriendlyName = 1 << 3,
        IsEnabled = 1 << 4,
        LocalAddresses = 1 << 5,
        LocalPorts = 1 << 6,
        LocalPortType = 1 << 7,
        Name = 1 << 8,
        Profiles = 1 << 9,
        Protocol = 1 << 10,
        RemoteAddresses = 1 << 11,
        RemotePorts = 1 << 12,
        Scope = 1 << 13,
        ServiceName = 1 << 14,
        UniqueId = 1 << 15
    }
}
