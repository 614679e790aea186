// Stand-in for the AbCommons library: a command running a delegate.
using System;
using System.Windows.Input;

namespace AbCommons.Commands
{
    /// <summary>A command that runs a delegate, optionally guarded by a predicate.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>Creates the command; without <paramref name="canExecute"/> it can always run.</summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>Raised whenever WPF requeries the commands.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <inheritdoc/>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        /// <inheritdoc/>
        public void Execute(object parameter) => _execute(parameter);
    }
}
