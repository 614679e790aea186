namespace EasyFirewall.View.Controls
{
    /// <summary>
    /// Tray notification content for a NotificationViewModel, which is set as DataContext in code.
    /// </summary>
    public partial class CustomNotificationControl : BaseNotification
    {
        /// <summary>
        /// Loads the markup.
        /// </summary>
        public CustomNotificationControl() => InitializeComponent();
    }
}
