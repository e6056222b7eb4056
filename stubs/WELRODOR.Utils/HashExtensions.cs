// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;

namespace WELRODOR.Utils
{
    /// <summary>Extension-method forms of <see cref="HashUtilities"/> (callers write <c>list.HashEnumerableValues()</c>).</summary>
    public static class HashExtensions
    {
        public static int HashEnumerableValues<T>(this IEnumerable<T> values, Func<T, int> hashFunction = null)
        {
            return HashUtilities.HashEnumerableValues(values, hashFunction);
        }

        public static int HashDictionaryValues<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, int> keyHash = null, Func<TValue, int> valueHash = null)
        {
            return HashUtilities.HashDictionaryValues(dictionary, keyHash, valueHash);
        }
    }
}
