// Stand-in for the AbGui library: shows a content element as a dialog inside a window's AbMessageBoxPanel.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;
using AbGui.Controls.Dialogs.AbMessageBox.View;

namespace AbGui.Controls.Dialogs.AbMessageBox
{
    /// <summary>Shows dialogs over the content of a window until their view model reports a result.</summary>
    public static class AbMessageBox
    {
        /// <summary>
        /// Shows <paramref name="content"/> in the AbMessageBoxPanel of <paramref name="owner"/> (default: the active
        /// window, else the main window; the main window's panel when that window has none) until its DataContext, an
        /// <see cref="IAbMessageBoxResultCommand"/>, raises ButtonClicked, and returns that result. The content supplies its own buttons, so
        /// <paramref name="button"/> does not change what is shown.
        /// </summary>
        public static Task<MessageBoxResult> ShowInternalAsync(FrameworkElement content, Window owner = null, MessageBoxButton button = MessageBoxButton.OK)
        {
            var completion = new TaskCompletionSource<MessageBoxResult>();
            Show(content, owner, completion.SetResult);
            return completion.Task;
        }

        /// <summary>
        /// Like <see cref="ShowInternalAsync"/>, but blocks in a nested dispatcher frame until the dialog closes.
        /// The content supplies its own buttons, so <paramref name="button"/> does not change what is shown.
        /// </summary>
        public static MessageBoxResult ShowInternal(FrameworkElement content, Window owner, MessageBoxButton button)
        {
            var frame = new DispatcherFrame();
            var result = MessageBoxResult.None;
            Show(content, owner, r =>
            {
                result = r;
                frame.Continue = false;
            });
            Dispatcher.PushFrame(frame);
            return result;
        }

        private static void Show(FrameworkElement content, Window owner, Action<MessageBoxResult> closed)
        {
            var window = owner
                ?? Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? Application.Current.MainWindow;
            var panel = (AbMessageBoxPanel.LoadedPanels.FirstOrDefault(p => Window.GetWindow(p) == window)
                ?? AbMessageBoxPanel.LoadedPanels.First(p => Window.GetWindow(p) == Application.Current.MainWindow)).MainPanel;

            content.HorizontalAlignment = HorizontalAlignment.Center;
            content.VerticalAlignment = VerticalAlignment.Center;
            var host = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            host.Children.Add(content);
            panel.Children.Add(host);

            var command = (IAbMessageBoxResultCommand)content.DataContext;
            ButtonClicked onClicked = null;
            onClicked = (_, e) =>
            {
                command.ButtonClicked -= onClicked;
                panel.Children.Remove(host);
                closed(e.Result);
            };
            command.ButtonClicked += onClicked;
        }
    }
}
