using System.Collections.Generic;

namespace EasyFirewall.Helpers
{
    /// <summary>
    /// Extensions of collections.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// Adds every item to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
