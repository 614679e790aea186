// Stand-in for the AbCommons library: a typed command running a delegate.
using System;

namespace AbCommons.Commands
{
    /// <summary>A command that runs a delegate taking a <typeparamref name="T"/>.</summary>
    public class RelayCommandGeneric<T> : BaseCommand<T>
    {
        private readonly Action<T> _execute;

        /// <summary>Creates the command.</summary>
        public RelayCommandGeneric(Action<T> execute)
        {
            _execute = execute;
        }

        /// <inheritdoc/>
        public override void Execute(T parameter) => _execute(parameter);
    }
}
