/*
 * Setter helpers for INotifyPropertyChanged classes. Each compares old and new values with the
 * default equality comparer, applies the new value only if it differs, raises PropertyChanged
 * through the handler passed in, and returns whether anything changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EasyFirewall.Helpers.Extensions
{
    internal static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// The value is stored before any event is raised, so handlers read the new value. The
        /// caller's property name is raised first, then each dependent property, so ["Summary"]
        /// raises the caller's name and then Summary.
        /// </summary>
        public static bool SetProperty<T>(
            this INotifyPropertyChanged npc,
            ref T storage,
            T value,
            PropertyChangedEventHandler eventHandler,
            string[] dependentProperties = null,
            [CallerMemberName] string name = null)
        {
            if (!HasValueChanged(storage, value))
                return false;

            storage = value;
            npc.InvokePropertyChanged(eventHandler, name);
            if (dependentProperties != null)
            {
                foreach(var dep in dependentProperties)
                    npc.InvokePropertyChanged(eventHandler, dep);
            }

            return true;
        }

        public static void InvokePropertyChanged(
            this INotifyPropertyChanged npc,
            PropertyChangedEventHandler eventHandler,
            [CallerMemberName] string propertyName = null)
        {
            eventHandler?.Invoke(npc, new PropertyChangedEventArgs(propertyName));
        }

        internal static bool HasValueChanged<T>(this T oldValue, T newValue)
        {
            return !EqualityComparer<T>.Default.Equals(oldValue, newValue);
        }

        /// <summary>
        /// Takes a setter instead of a ref, for values held somewhere other than a field.
        /// </summary>
        internal static bool SetProperty<T>(
            this INotifyPropertyChanged npc,
            T oldValue,
            T newValue,
            System.Action<T> setter,
            PropertyChangedEventHandler eventHandler,
            [CallerMemberName] string name = null)
        {
            if (!HasValueChanged(oldValue, newValue))
                return false;
            setter.Invoke(newValue);
            npc.InvokePropertyChanged(eventHandler, name);
            return true;
        }
    }
}
