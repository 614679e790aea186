// Stand-in for the Easy.MessageHub library: an in-process publish/subscribe hub.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Easy.MessageHub
{
    /// <summary>
    /// Calls, on the publishing thread, every action subscribed to the published message's type.
    /// </summary>
    public class MessageHub : IMessageHub
    {
        private readonly object _lock = new object();
        private readonly List<Delegate> _subscriptions = new List<Delegate>();

        /// <inheritdoc />
        public void Publish<T>(T message)
        {
            Action<T>[] actions;
            lock (_lock)
            {
                actions = _subscriptions.OfType<Action<T>>().ToArray();
            }
            foreach (var action in actions)
            {
                action(message);
            }
        }

        /// <inheritdoc />
        public void Subscribe<T>(Action<T> action)
        {
            lock (_lock)
            {
                _subscriptions.Add(action);
            }
        }
    }
}
