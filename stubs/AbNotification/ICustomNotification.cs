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

        /// <summary>Whether the configure button is shown.</summary>
        bool ShowConfigureButton { get; set; }

        /// <summary>Whether the more info button is shown.</summary>
        bool ShowMoreInfoButton { get; set; }

        /// <summary>The title.</summary>
        string Title { get; set; }
    }
}
