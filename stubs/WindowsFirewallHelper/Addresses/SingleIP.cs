// Stand-in for the WindowsFirewallHelper library: a single IP address as a rule address.
using System.Net;

namespace WindowsFirewallHelper.Addresses
{
    /// <summary>
    /// One IP address; <see cref="Any"/> stands for every address. Compared by value.
    /// </summary>
    public sealed class SingleIP : IAddress
    {
        private readonly IPAddress _address;

        /// <summary>Any address (0.0.0.0), written as "*".</summary>
        public static SingleIP Any { get; } = new SingleIP(IPAddress.Any);

        /// <summary>
        /// Wraps the given address.
        /// </summary>
        public SingleIP(IPAddress address)
        {
            _address = address;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is SingleIP other && other._address.Equals(_address);

        /// <inheritdoc />
        public override int GetHashCode() => _address.GetHashCode();

        /// <summary>"*" for <see cref="Any"/>, otherwise the address.</summary>
        public override string ToString() => Equals(Any) ? "*" : _address.ToString();
    }
}
