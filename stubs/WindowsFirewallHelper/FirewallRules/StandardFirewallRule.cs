// Stand-in for the WindowsFirewallHelper library: a firewall rule kept in memory.
using System;
using WindowsFirewallHelper.Addresses;

namespace WindowsFirewallHelper.FirewallRules
{
    /// <summary>
    /// A rule of the in-memory firewall; new rules are enabled, inbound and apply to any address,
    /// port and protocol.
    /// </summary>
    public class StandardFirewallRule : IFirewallRule
    {
        private ushort[] _localPorts = Array.Empty<ushort>();

        /// <summary>
        /// Creates a rule with the given name for the given profiles.
        /// </summary>
        public StandardFirewallRule(string name, FirewallProfiles profiles)
        {
            Name = name;
            Profiles = profiles;
        }

        /// <inheritdoc />
        public FirewallAction Action { get; set; }

        /// <inheritdoc />
        public string ApplicationName { get; set; }

        /// <inheritdoc />
        public FirewallDirection Direction { get; set; } = FirewallDirection.Inbound;

        /// <summary>The same as <see cref="Name"/>.</summary>
        public string FriendlyName => Name;

        /// <inheritdoc />
        public bool IsEnable { get; set; } = true;

        /// <inheritdoc />
        public IAddress[] LocalAddresses { get; set; } = { SingleIP.Any };

        /// <summary>
        /// The local ports; setting them makes <see cref="LocalPortType"/> Specific, or All when
        /// there are none.
        /// </summary>
        public ushort[] LocalPorts
        {
            get => _localPorts;
            set
            {
                _localPorts = value;
                LocalPortType = value.Length > 0 ? FirewallPortType.Specific : FirewallPortType.All;
            }
        }

        /// <inheritdoc />
        public FirewallPortType LocalPortType { get; set; } = FirewallPortType.All;

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public FirewallProfiles Profiles { get; }

        /// <inheritdoc />
        public FirewallProtocol Protocol { get; set; } = FirewallProtocol.Any;

        /// <inheritdoc />
        public IAddress[] RemoteAddresses { get; set; } = { SingleIP.Any };

        /// <inheritdoc />
        public ushort[] RemotePorts { get; set; } = Array.Empty<ushort>();

        /// <inheritdoc />
        public FirewallScope Scope { get; set; } = FirewallScope.All;

        /// <inheritdoc />
        public string ServiceName { get; set; }
    }
}
