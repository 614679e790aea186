using System;
using System.Windows;
using System.Windows.Controls;
using AbGui.Controls.Dialogs.AbMessageBox;
using AbGui.Controls.Dialogs.AbMessageBox.Interfaces;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Shows a message with a glyph as a dialog without buttons from construction until disposed.
    /// </summary>
    public class BlockingMessageDialogHelper : IAbMessageBoxResultCommand, IDisposable
    {
        /// <summary>
        /// Raised by Dispose, which closes the dialog.
        /// </summary>
        public event ButtonClicked ButtonClicked;

        /// <summary>
        /// Shows the message beside the DataTemplate found under glyphResourceKey (none if missing).
        /// </summary>
        public BlockingMessageDialogHelper(string message, string glyphResourceKey)
        {
            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Background = SystemColors.WindowBrush,
                DataContext = this,
            };
            content.Children.Add(new ContentPresenter
            {
                ContentTemplate = Application.Current.TryFindResource(glyphResourceKey) as DataTemplate,
                Margin = new Thickness(20, 20, 10, 20),
                VerticalAlignment = VerticalAlignment.Center,
            });
            content.Children.Add(new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 400,
                Margin = new Thickness(10, 20, 20, 20),
                VerticalAlignment = VerticalAlignment.Center,
            });

            _ = AbMessageBox.ShowInternalAsync(content);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void Dispose()
        {
            ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK));
        }
    }
}
