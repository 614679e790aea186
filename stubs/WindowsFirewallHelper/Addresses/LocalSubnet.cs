// Stand-in for the WindowsFirewallHelper library: the "local subnet" rule address.
namespace WindowsFirewallHelper.Addresses
{
    /// <summary>
    /// Every address of the subnets the computer is attached to.
    /// </summary>
    public sealed class LocalSubnet : IAddress
    {
        /// <summary>"LocalSubnet".</summary>
        public override string ToString() => "LocalSubnet";
    }
}
