using System.Collections.Generic;

namespace EasyFirewall.Helpers
{
    internal static class DictionaryHelper
    {
        /// <summary>
        /// Lets a dictionary be enumerated with deconstruction, as in foreach (var (k, v) in dict).
        /// </summary>
        public static void Deconstruct<T1, T2>(this KeyValuePair<T1, T2> tuple, out T1 key, out T2 value)
        {
            key = tuple.Key;
            value = tuple.Value;
        }

        /// <summary>
        /// Adds the specified key/value pair to the dictionary if the key
        /// does not already exist.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // A duplicate key keeps the existing value and returns false instead of throwing.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, value);
                return true;
            }
            return false;
        }
    }
}
