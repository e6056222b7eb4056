// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Collections.Generic;

namespace WELRODOR.Utils.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Adds all <paramref name="items"/> to <paramref name="collection"/> (e.g. a MailAddressCollection).</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>Adds the pairs to the dictionary; a key already present gets the new value.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            if (pairs == null)
            {
                return;
            }

            foreach (KeyValuePair<TKey, TValue> pair in pairs)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
