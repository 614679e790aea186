// Stand-in for the WindowsFirewallHelper library: a subnet as a rule address.
using System.Net;

namespace WindowsFirewallHelper.Addresses
{
    /// <summary>
    /// A subnet given by an address and the number of its prefix bits.
    /// </summary>
    public sealed class NetworkAddress : IAddress
    {
        private readonly IPAddress _address;
        private readonly int _prefixLength;

        /// <summary>
        /// Creates the subnet address/prefixLength.
        /// </summary>
        public NetworkAddress(IPAddress address, int prefixLength)
        {
            _address = address;
            _prefixLength = prefixLength;
        }

        /// <summary>"address/bits".</summary>
        public override string ToString() => $"{_address}/{_prefixLength}";
    }
}
