// Stand-in for the AbCommons library: a typed command base.
using System;
using System.Windows.Input;

namespace AbCommons.Commands
{
    /// <summary>A command that always can run and takes a parameter of type <typeparamref name="T"/>.</summary>
    public abstract class BaseCommand<T> : ICommand
    {
        /// <summary>Raised whenever WPF requeries the commands.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => true;

        /// <summary>Runs the command.</summary>
        public abstract void Execute(T parameter);

        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }
}
