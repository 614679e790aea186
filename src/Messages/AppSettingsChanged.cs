namespace EasyFirewall.Messages
{
    /// <summary>
    /// Tells that a setting has changed.
    /// </summary>
    public class AppSettingsChanged
    {
        /// <summary>
        /// The name of the changed setting.
        /// </summary>
        public string SettingName { get; }

        /// <summary>
        /// Creates the message.
        /// </summary>
        public AppSettingsChanged(string settingName)
        {
            SettingName = settingName;
        }
    }
}
