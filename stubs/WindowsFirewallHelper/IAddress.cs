// Stand-in for the WindowsFirewallHelper library: the common type of rule addresses.
namespace WindowsFirewallHelper
{
    /// <summary>
    /// An address condition of a rule; its text form is given by ToString.
    /// </summary>
    public interface IAddress
    {
    }
}
