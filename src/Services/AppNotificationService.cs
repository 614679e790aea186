/*
 * Shows tray notifications and owns the application's tray icon. The constructor subscribes
 * ShowNotification to ShowNotificationMessage on the message hub. It also starts a background
 * thread that waits five seconds and then creates the tray icon on the dispatcher. Each message
 * becomes a view model and a CustomNotificationControl, which are queued in the
 * NotificationManager, and the manager's close events are passed on through NotificationClosed.
 * Close sets a flag and then disposes the icon; the flag stops the delayed creation if it has not
 * run yet.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AbLog.Commons.Interfaces;
using AbNotification;
using AbNotification.Interface;
using AbNotification.Model;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.Services.Factories;
using EasyFirewall.View.Controls;
using EasyFirewall.ViewModel.ViewModels;
using Hardcodet.Wpf.TaskbarNotification;
using Image = System.Windows.Controls.Image;
using Timer = System.Threading.Timer;

namespace EasyFirewall.Services
{
    public class AppNotificationService
    {
        private readonly IAbLog _log;
        private readonly NotificationManager _notificationManager;
        private readonly NotificationViewModelFactory _notificationFactory;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Static, so every instance shares the numbering. It is incremented once per shown
        /// notification and starts at zero, so the first notification gets 1.
        /// </summary>
        private static int _nextMsgId;

        private TaskbarIcon _taskbarIcon;
        private bool _closed;
        public event EventHandler<NotificationClosedEventArgs> NotificationClosed;

        public AppNotificationService(NotificationViewModelFactory notificationFactory, NotificationManager notificationManager, Dispatcher dispatcher, IMessageHub messageHub, IAbLog log)
        {
            _notificationFactory = notificationFactory;
            _log = log;
            _notificationManager = notificationManager;
            _notificationManager.NotificationClosed += OnNotificationClosed;
            _dispatcher = dispatcher;

            // The icon is created after a fixed five-second wait on this separate thread.
            // ShowTrayIcon is sent through the dispatcher because it reads application resources
            // and keeps a WPF object.
            Thread t = new Thread(() =>
            {
                Thread.Sleep(5000);
                _dispatcher.Invoke(() =>
                {
                    ShowTrayIcon();
                });
            });
            t.Start();

            messageHub.Subscribe<ShowNotificationMessage>(ShowNotification);
        }

        private void ShowNotification(ShowNotificationMessage notificationMessage)
        {
            var vm = _notificationFactory.CreateFromMessage(notificationMessage);
            // The close handler may be called from any thread, so clearing the manager's current
            // notification is marshalled onto the dispatcher.
            vm.CloseHandler += () => _dispatcher.Invoke(ClearCurrentNotification);

            _dispatcher.Invoke(() =>
            {
                // The control is built inside the dispatcher call because WPF elements must be
                // created on the thread that owns them.
                var uc = new CustomNotificationControl() { DataContext = vm };
                Interlocked.Increment(ref _nextMsgId);

                // Log label made from the counter and the text resource key. For example, the
                // third notification with key Foo gives #3: "Foo". The same counter value is
                // passed to AddNotification.
                var notificationID = $"#{_nextMsgId}: \"{notificationMessage.NotificationTextResKey}\""; 
                uc.Loaded += (s, e) => _log?.Debug("Loaded tray notification control " + notificationID);
                uc.Unloaded += (s, e) => _log?.Debug("Unloaded tray notification control " + notificationID);

                _log?.Info($"Enqueuing tray notification {notificationID}\nHas Rules info: {(notificationMessage.NewFirewallRules != null)}\nAllow DSA: {(notificationMessage.DoNotShowAgainSetter != null)}");
                _notificationManager.AddNotification(uc, notificationMessage.NotificationDuration, _nextMsgId);
            });
        }
        private void OnNotificationClosed(object sender, NotificationClosedEventArgs e)
        {
            _log?.Info($"Notification #{e.MessageId} closed by notification manager.");
            // Forwards the manager's event unchanged, keeping its sender and arguments.
            NotificationClosed?.Invoke(sender, e);
        }
        private void ClearCurrentNotification()
        {
            _notificationManager.ClearCurrentNotification();
        }



        private void ShowTrayIcon()
        {
            // After Close, the icon is not created any more.
            if (!_closed)
                _taskbarIcon = Application.Current.FindResource("EasyFirewallTrayIcon") as TaskbarIcon;
        }

        public void Close()
        {
            _closed = true;
            CloseTrayIcon();
        }
        private void CloseTrayIcon()
        {
            try
            {
                // A null icon means it was never created or was already disposed, so a second
                // Close does nothing.
                if (_taskbarIcon != null)
                {
                    _taskbarIcon.Visibility = Visibility.Collapsed;
                    _taskbarIcon.Dispose();
                    _taskbarIcon = null;
                }
            }
            catch (Exception ex)
            {
                // Disposal errors are logged and swallowed, so Close does not throw.
                _log?.Info("Error while disposing taskbar icon", ex);
            }
        }
    }
}
