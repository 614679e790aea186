// Stand-in for the WindowsFirewallHelper library: a range of IP addresses as a rule address.
using System.Net;

namespace WindowsFirewallHelper.Addresses
{
    /// <summary>
    /// The addresses from a start address to an end address, both included.
    /// </summary>
    public sealed class IPRange : IAddress
    {
        private readonly IPAddress _start;
        private readonly IPAddress _end;

        /// <summary>
        /// Creates the range from start to end.
        /// </summary>
        public IPRange(IPAddress start, IPAddress end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>"start-end".</summary>
        public override string ToString() => $"{_start}-{_end}";
    }
}
