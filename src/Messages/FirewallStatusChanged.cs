namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that the firewall was switched on or off.
    /// </summary>
    public class FirewallStatusChanged
    {
        /// <summary>
        /// Whether the firewall is on.
        /// </summary>
        public bool IsActivated { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public FirewallStatusChanged(bool isActivated)
        {
            IsActivated = isActivated;
        }
    }
}
