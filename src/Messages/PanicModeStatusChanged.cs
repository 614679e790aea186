namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that panic mode was switched on or off.
    /// </summary>
    public class PanicModeStatusChanged
    {
        /// <summary>
        /// Whether panic mode is on.
        /// </summary>
        public bool IsEnabled { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public PanicModeStatusChanged(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
