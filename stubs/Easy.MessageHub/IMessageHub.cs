// Stand-in for the Easy.MessageHub library: the publish/subscribe contract.
using System;

namespace Easy.MessageHub
{
    /// <summary>
    /// Delivers published messages to the subscribers of their type.
    /// </summary>
    public interface IMessageHub
    {
        /// <summary>Sends the message to every subscriber of its type.</summary>
        void Publish<T>(T message);

        /// <summary>Registers an action for messages of type T.</summary>
        void Subscribe<T>(Action<T> action);
    }
}
