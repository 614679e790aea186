// Stand-in for the Microsoft.Xaml.Behaviors library: behaviors that add logic to an element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A behavior; attach it with Interaction.Behaviors.
    /// </summary>
    public abstract class Behavior : AttachableObject
    {
        /// <summary>Called after the behavior was attached to its element.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behavior is detached from its element.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behavior for elements of type T.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>The element the behavior is attached to.</summary>
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        internal override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }
    }
}
