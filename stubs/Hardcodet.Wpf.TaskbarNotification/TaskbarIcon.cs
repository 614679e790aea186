// Stand-in for the Hardcodet.Wpf.TaskbarNotification library: a tray icon handed on to H.NotifyIcon's TaskbarIcon.
using System;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// A tray icon that is created as soon as it is initialized, also when it is defined in resources.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// Creates the tray icon once XAML has set its properties.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }
    }
}
