// Stand-in for the Microsoft.Xaml.Behaviors library: the base of everything that attaches to an element.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// An object that is attached to an element; as a Freezable it shares the element's DataContext.
    /// </summary>
    public abstract class AttachableObject : Animatable
    {
        internal abstract void Attach(DependencyObject associatedObject);

        internal abstract void Detach();

        /// <inheritdoc />
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
