using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Helpers take the handler as a parameter because C# only lets an event be invoked inside its
    /// declaring class.
    /// </summary>
    internal static class NotifyPropertyChangedHelper
    {
        /// <summary>
        /// Utility extension method for setting a property and raising an event for it immediately after.
        /// </summary>
        /// <typeparam name="T">Type of the storage being used to set the property.</typeparam>
        /// <param name="npc">The NotifyPropertyChanged implementation.</param>
        /// <param name="storage">The storage of the property being set.</param>
        /// <param name="value">The new value being set.</param>
        /// <param name="eventHandler">Safe PropertyChanged event handler from the calling class.</param>
        /// <param name="dependentProperties">Dependent properties that should also be raised after the property changed.</param>
        /// <param name="name">Name of the property.</param>
        /// <returns>True if the value was set, false if no value changed.</returns>
        public static bool SetProperty<T>(
            this INotifyPropertyChanged npc,
            ref T storage,
            T value,
            PropertyChangedEventHandler eventHandler,
            string[] dependentProperties = null,
            [CallerMemberName] string name = null)
        {
            // Only set the value and raise PropertyChanged if the new value is different.
            if (!HasValueChanged(storage, value)) return false;
            // Storage is written before notifying, so handlers that read the property see the new
            // value.
            storage = value;

            // Invoke the event for the property that just changed.
            InvokePropertyChanged(npc, eventHandler, name);
            // Dependent names are raised after the changed property, in array order, with the same
            // sender.
            if (dependentProperties != null)
            {
                foreach (var property in dependentProperties)
                {
                    InvokePropertyChanged(npc, eventHandler, property);
                }
            }
            return true;
        }

        public static void InvokePropertyChanged(
            this INotifyPropertyChanged npc,
            PropertyChangedEventHandler eventHandler,
            [CallerMemberName] string propertyName = null)
        {
            // A null handler means there are no subscribers, and nothing is raised.
            eventHandler?.Invoke(npc, new PropertyChangedEventArgs(propertyName));
        }

        internal static bool HasValueChanged<T>(this T oldValue, T newValue)
        {
            // Uses the type's default equality: IEquatable or Equals overrides, otherwise
            // reference equality. Two nulls count as unchanged.
            return !EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }

        /// <summary>
        /// For values that cannot be passed by ref, such as properties on another object. The
        /// setter runs before notifying. No dependent properties are raised here.
        /// </summary>
        internal static bool SetProperty<T>(
            this INotifyPropertyChanged npc,
            T oldValue,
            T newValue,
            Action<T> setter,
            PropertyChangedEventHandler eventHandler,
            [CallerMemberName] string name = null)
        {
            // Only set the value and raise PropertyChanged if the new value is different.
            if (!HasValueChanged(oldValue, newValue)) return false;

            // Invoke setter
            setter(newValue);

            // Invoke the event for the property that just changed.
            npc.InvokePropertyChanged(eventHandler, name);
            return true;
        }
    }
}
