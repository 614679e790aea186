namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the Wi-Fi radio was switched.
    /// </summary>
    public class WifiStatusChanged
    {
        /// <summary>
        /// Whether the radio is on.
        /// </summary>
        public bool IsWifiEnabled { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public WifiStatusChanged(bool isWifiEnabled)
        {
            IsWifiEnabled = isWifiEnabled;
        }
    }
}
