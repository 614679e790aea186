using System.Threading.Tasks;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Switches the network adapters off and on (panic mode).
    /// </summary>
    public interface INetworkAdapterManager
    {
        /// <summary>
        /// Disables the network adapters; true on success.
        /// </summary>
        Task<bool> DisableAdapters();

        /// <summary>
        /// Enables the network adapters again; true on success.
        /// </summary>
        Task<bool> EnableAdapters();

        /// <summary>
        /// Whether any network adapter is enabled.
        /// </summary>
        bool CheckAnyAdaptersEnabled();
    }
}
