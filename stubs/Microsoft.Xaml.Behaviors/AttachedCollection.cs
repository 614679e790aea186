// Stand-in for the Microsoft.Xaml.Behaviors library: the collections behind Interaction.Behaviors and Interaction.Triggers.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// A collection whose items are attached to its element when added and detached when removed.
    /// </summary>
    public class AttachedCollection<T> : FreezableCollection<T> where T : AttachableObject
    {
        private DependencyObject _associatedObject;

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            foreach (var item in this)
            {
                item.Attach(associatedObject);
            }
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (T item in e.OldItems ?? new T[0])
            {
                item.Detach();
            }
            foreach (T item in e.NewItems ?? new T[0])
            {
                item.Attach(_associatedObject);
            }
        }
    }
}
