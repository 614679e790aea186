// Stand-in for the AbNotification library: shows queued notifications one at a time at the bottom right of the screen.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using AbNotification.Interface;
using AbNotification.Model;

namespace AbNotification
{
    /// <summary>Shows queued notifications one at a time in a small top-most window for their duration.</summary>
    public class NotificationManager
    {
        private readonly Queue<(ICustomNotification Notification, int DurationMillis, int MessageId)> _queue = new Queue<(ICustomNotification, int, int)>();
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private ICustomNotification _current;
        private int _currentMessageId;
        private Window _window;

        /// <summary>Creates the manager; it must be created on the UI thread.</summary>
        public NotificationManager()
        {
            _timer.Tick += (_, _) => ClearCurrentNotification();
        }

        /// <summary>Raised after a notification was closed.</summary>
        public event EventHandler<NotificationClosedEventArgs> NotificationClosed;

        /// <summary>Queues <paramref name="notification"/>, shown for <paramref name="durationMillis"/> ms once the ones before it are closed.</summary>
        public void AddNotification(ICustomNotification notification, int durationMillis, int messageId)
        {
            _queue.Enqueue((notification, durationMillis, messageId));
            if (_current == null)
            {
                ShowNext();
            }
        }

        /// <summary>Closes the notification shown now, then shows the next queued one.</summary>
        public void ClearCurrentNotification()
        {
            if (_current == null)
            {
                return;
            }
            _timer.Stop();
            _current.Close -= OnNotificationClose;
            _current = null;
            _window.Close();
            NotificationClosed?.Invoke(this, new NotificationClosedEventArgs(_currentMessageId));
            ShowNext();
        }

        private void ShowNext()
        {
            if (_queue.Count == 0)
            {
                return;
            }
            (_current, var durationMillis, _currentMessageId) = _queue.Dequeue();
            _current.Close += OnNotificationClose;
            _window = new Window
            {
                Content = _current.UserControl,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false
            };
            _window.SizeChanged += (s, _) =>
            {
                var window = (Window)s;
                window.Left = SystemParameters.WorkArea.Right - window.ActualWidth;
                window.Top = SystemParameters.WorkArea.Bottom - window.ActualHeight;
            };
            _window.Show();
            _timer.Interval = TimeSpan.FromMilliseconds(durationMillis);
            _timer.Start();
        }

        private void OnNotificationClose(object sender, EventArgs e) => ClearCurrentNotification();
    }
}
