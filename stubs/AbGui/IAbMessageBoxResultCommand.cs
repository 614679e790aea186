// Stand-in for the AbGui library: how a dialog's view model reports the button the user chose.
using System;
using System.Windows;

namespace AbGui.Controls.Dialogs.AbMessageBox.Interfaces
{
    /// <summary>Handler of <see cref="IAbMessageBoxResultCommand.ButtonClicked"/>.</summary>
    public delegate void ButtonClicked(object sender, MessageBoxResultArgs e);

    /// <summary>Carries the result of a dialog button.</summary>
    public class MessageBoxResultArgs : EventArgs
    {
        /// <summary>Creates the arguments for <paramref name="result"/>.</summary>
        public MessageBoxResultArgs(MessageBoxResult result)
        {
            Result = result;
        }

        /// <summary>The chosen result.</summary>
        public MessageBoxResult Result { get; }
    }

    /// <summary>Implemented by the DataContext of dialog contents; raising ButtonClicked closes the dialog.</summary>
    public interface IAbMessageBoxResultCommand
    {
        /// <summary>Raised when the user chose a result.</summary>
        event ButtonClicked ButtonClicked;
    }
}
