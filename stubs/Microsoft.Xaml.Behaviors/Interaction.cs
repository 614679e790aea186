// Stand-in for the Microsoft.Xaml.Behaviors library: the attached Behaviors and Triggers collections.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Attaches behaviors and triggers to elements from XAML.
    /// </summary>
    public static class Interaction
    {
        // Registered under other names so XAML goes through the getters, which create the collections.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(AttachedCollection<Behavior>), typeof(Interaction));

        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(AttachedCollection<EventTrigger>), typeof(Interaction));

        /// <summary>The behaviors of the element, created on first use.</summary>
        public static AttachedCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            return GetCollection<Behavior>(obj, BehaviorsProperty);
        }

        /// <summary>The triggers of the element, created on first use.</summary>
        public static AttachedCollection<EventTrigger> GetTriggers(DependencyObject obj)
        {
            return GetCollection<EventTrigger>(obj, TriggersProperty);
        }

        private static AttachedCollection<T> GetCollection<T>(DependencyObject obj, DependencyProperty property) where T : AttachableObject
        {
            var collection = (AttachedCollection<T>)obj.GetValue(property);
            if (collection == null)
            {
                collection = new AttachedCollection<T>();
                // Setting it as the element's value gives it the element as inheritance context.
                obj.SetValue(property, collection);
                collection.Attach(obj);
            }
            return collection;
        }
    }
}
