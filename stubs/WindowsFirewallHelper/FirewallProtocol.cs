// Stand-in for the WindowsFirewallHelper library: an IP protocol, compared by its number.
namespace WindowsFirewallHelper
{
    /// <summary>
    /// An IP protocol given by its number; two instances with the same number are equal.
    /// </summary>
    public sealed class FirewallProtocol
    {
        private const int _anyNumber = 256;
        private readonly int _number;

        /// <summary>Any protocol.</summary>
        public static FirewallProtocol Any { get; } = new FirewallProtocol(_anyNumber);

        /// <summary>TCP (6).</summary>
        public static FirewallProtocol TCP { get; } = new FirewallProtocol(6);

        /// <summary>UDP (17).</summary>
        public static FirewallProtocol UDP { get; } = new FirewallProtocol(17);

        /// <summary>ICMP for IPv4 (1).</summary>
        public static FirewallProtocol ICMPv4 { get; } = new FirewallProtocol(1);

        /// <summary>ICMP for IPv6 (58).</summary>
        public static FirewallProtocol ICMPv6 { get; } = new FirewallProtocol(58);

        /// <summary>
        /// Creates a protocol from its number.
        /// </summary>
        public FirewallProtocol(int number)
        {
            _number = number;
        }

        /// <summary>Equal when both are protocols with the same number.</summary>
        public static bool operator ==(FirewallProtocol left, FirewallProtocol right) => Equals(left, right);

        /// <summary>Not equal when the numbers differ or only one side is null.</summary>
        public static bool operator !=(FirewallProtocol left, FirewallProtocol right) => !Equals(left, right);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is FirewallProtocol other && other._number == _number;

        /// <inheritdoc />
        public override int GetHashCode() => _number;

        /// <summary>
        /// The protocol's name (TCP, UDP, Any, ICMPv4, ICMPv6), otherwise its number.
        /// </summary>
        public override string ToString()
        {
            switch (_number)
            {
                case 1: return "ICMPv4";
                case 6: return "TCP";
                case 17: return "UDP";
                case 58: return "ICMPv6";
                case _anyNumber: return "Any";
                default: return _number.ToString();
            }
        }
    }
}
