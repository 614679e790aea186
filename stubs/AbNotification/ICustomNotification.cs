// Stand-in for the AbNotification library: a control that can be shown as a notification.
using System;
using System.Windows.Controls;

namespace AbNotification.Interface
{
    /// <summary>A notification control shown by the NotificationManager.</summary>
    public interface ICustomNotification
    {
        /// <summary>The control to show.</summary>
        UserControl UserControl { get; }

        /// <summary>Raised when the notification wants to be closed.</summary>
        event EventHandler Close;
    }
}
