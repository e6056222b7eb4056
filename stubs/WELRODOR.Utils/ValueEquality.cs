// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Value comparisons used to tell whether a model was changed: null and empty count as equal for strings and
    /// collections (an unset field and an empty one show the same).
    /// </summary>
    public static class ValueEquality
    {
        /// <summary>Ordinal comparison; null and "" are equal.</summary>
        public static bool AreStringsEqual(string x, string y)
        {
            return AreStringsEqual(x, y, StringComparison.Ordinal);
        }

        public static bool AreStringsEqual(string x, string y, StringComparison comparison)
        {
            return string.Equals(x ?? string.Empty, y ?? string.Empty, comparison);
        }

        public static bool AreObjectsEqual(object x, object y)
        {
            return Equals(x, y);
        }

        public static bool AreNullableIntsEqual(int? x, int? y) => Nullable.Equals(x, y);

        public static bool AreNullableGuidsEqual(Guid? x, Guid? y) => Nullable.Equals(x, y);

        public static bool AreNullableDecimalsEqual(decimal? x, decimal? y) => Nullable.Equals(x, y);

        public static bool AreNullableDoublesEqual(double? x, double? y) => Nullable.Equals(x, y);

        public static bool AreNullableDateTimesEqual(DateTime? x, DateTime? y) => Nullable.Equals(x, y);

        public static bool AreNullableDateTimeOffsetsEqual(DateTimeOffset? x, DateTimeOffset? y) => Nullable.Equals(x, y);

        /// <summary>
        /// Same number of elements and equal elements; with <paramref name="ignoreOrder"/> the order does not matter
        /// (compared as multisets), otherwise element i must equal element i. Null equals an empty list.
        /// </summary>
        public static bool AreListsEqual<T>(this IEnumerable<T> x, IEnumerable<T> y, bool ignoreOrder = false)
        {
            return AreListsEqual(x, y, EqualityComparer<T>.Default, ignoreOrder);
        }

        public static bool AreListsEqual<T>(this IEnumerable<T> x, IEnumerable<T> y, IEqualityComparer<T> comparer, bool ignoreOrder = false)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            List<T> left = x == null ? new List<T>() : x.ToList();
            List<T> right = y == null ? new List<T>() : y.ToList();
            if (left.Count != right.Count)
            {
                return false;
            }

            if (!ignoreOrder)
            {
                return left.SequenceEqual(right, comparer);
            }

            // multiset comparison: every element of x removes one equal element of y
            foreach (T item in left)
            {
                int index = right.FindIndex(other => comparer.Equals(item, other));
                if (index < 0)
                {
                    return false;
                }

                right.RemoveAt(index);
            }

            return true;
        }

        /// <summary>The same elements in the same order; null equals an empty sequence.</summary>
        public static bool AreEnumerablesEqual<T>(IEnumerable<T> x, IEnumerable<T> y)
        {
            return AreEnumerablesEqual(x, y, EqualityComparer<T>.Default);
        }

        public static bool AreEnumerablesEqual<T>(IEnumerable<T> x, IEnumerable<T> y, IEqualityComparer<T> comparer)
        {
            return (x ?? Enumerable.Empty<T>()).SequenceEqual(y ?? Enumerable.Empty<T>(), comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>The same keys, each with an equal value; null equals an empty dictionary.</summary>
        public static bool AreDictionariesEqual<TKey, TValue>(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
        {
            return AreDictionariesEqual(x, y, null, null);
        }

        /// <summary>
        /// Like <see cref="AreDictionariesEqual{TKey, TValue}(IDictionary{TKey, TValue}, IDictionary{TKey, TValue})"/>,
        /// keys compared with <paramref name="keyComparer"/> and values with <paramref name="valueComparer"/> (null: default).
        /// </summary>
        public static bool AreDictionariesEqual<TKey, TValue>(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y,
            IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
        {
            int countX = x == null ? 0 : x.Count;
            int countY = y == null ? 0 : y.Count;
            if (countX != countY)
            {
                return false;
            }

            if (countX == 0)
            {
                return true;
            }

            valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
            foreach (KeyValuePair<TKey, TValue> pair in x)
            {
                TValue other;
                bool found;
                if (keyComparer == null)
                {
                    found = y.TryGetValue(pair.Key, out other);
                }
                else
                {
                    KeyValuePair<TKey, TValue>[] matches = y.Where(candidate => keyComparer.Equals(pair.Key, candidate.Key)).Take(1).ToArray();
                    found = matches.Length == 1;
                    other = found ? matches[0].Value : default(TValue);
                }

                if (!found || !valueComparer.Equals(pair.Value, other))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
