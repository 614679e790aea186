// Stand-in for the Microsoft.Xaml.Behaviors library: an action that executes a command.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Executes <see cref="Command"/> when its trigger fires.
    /// </summary>
    public class InvokeCommandAction : Animatable
    {
        /// <summary>Identifies <see cref="Command"/>.</summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        /// <summary>Identifies <see cref="CommandParameter"/>.</summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction));

        /// <summary>The command to execute.</summary>
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>The parameter passed to the command.</summary>
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>Whether the event args are passed when no <see cref="CommandParameter"/> is set.</summary>
        public bool PassEventArgsToCommand { get; set; }

        internal void Invoke(object eventArgs)
        {
            var parameter = CommandParameter ?? (PassEventArgsToCommand ? eventArgs : null);
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
        }

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
