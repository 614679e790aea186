using System.Threading.Tasks;

namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Reads and switches the Wi-Fi radio.
    /// </summary>
    public interface IWifiManager
    {
        /// <summary>
        /// Whether a Wi-Fi adapter exists.
        /// </summary>
        bool IsWifiAdapterPresent { get; }

        /// <summary>
        /// Whether the Wi-Fi radio is on.
        /// </summary>
        bool IsWifiEnabled { get; }

        /// <summary>
        /// Starts watching the radio state.
        /// </summary>
        void StartMonitoring();

        /// <summary>
        /// Stops watching the radio state.
        /// </summary>
        void StopMonitoring();

        /// <summary>
        /// Switches the radio on or off; true on success.
        /// </summary>
        Task<bool> SetWifiEnabled(bool isWifiEnabled);
    }
}
