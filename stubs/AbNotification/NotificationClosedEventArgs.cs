// Stand-in for the AbNotification library: tells which notification was closed.
using System;

namespace AbNotification.Model
{
    /// <summary>Arguments of NotificationManager.NotificationClosed.</summary>
    public class NotificationClosedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments for the notification <paramref name="messageId"/>.</summary>
        public NotificationClosedEventArgs(int messageId)
        {
            MessageId = messageId;
        }

        /// <summary>The id the notification was added with.</summary>
        public int MessageId { get; }
    }
}
