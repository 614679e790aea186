using System;
using System.ComponentModel;
using System.Windows;
using Easy.MessageHub;
using EasyFirewall.Messages;
using EasyFirewall.ViewModel.ViewModels;

namespace EasyFirewall.View.Views
{
    /// <summary>
    /// The main window; its view model, MainViewModel, comes from the locator.
    /// </summary>
    public partial class MainView : Window
    {
        private readonly IMessageHub _messageHub;

        /// <summary>
        /// Creates the window; size changes are published through the hub.
        /// </summary>
        public MainView(IMessageHub messageHub)
        {
            _messageHub = messageHub;
            InitializeComponent();
        }

        /// <summary>
        /// Set before the application shuts down, so closing then really closes the window.
        /// </summary>
        internal bool IsExiting { get; set; }

        private MainViewModel ViewModel => (MainViewModel)DataContext;

        /// <summary>
        /// The window is loaded before its children, so OnLoaded is queued until the dialog panel
        /// is loaded too and can show the prompts OnLoaded may raise.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) => Dispatcher.BeginInvoke(new Action(ViewModel.OnLoaded));

        /// <summary>
        /// Closing by the user runs the close command, which hides the window to the tray or shuts
        /// the application down, as the settings say.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!IsExiting)
            {
                e.Cancel = true;
                ViewModel.CloseWindowCommand.Execute(null);
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _messageHub.Publish(new MainWindowSizeChanged(e.NewSize.Height));
        }
    }
}
