// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Hash codes that match <see cref="ValueEquality"/>: null and empty strings/collections hash alike, and
    /// collections hash independently of their order (so they suit ordered and unordered comparisons).
    /// </summary>
    public static class HashUtilities
    {
        /// <summary>Combines hash codes (order matters).</summary>
        public static int CombineHashCodes(params int[] hashCodes)
        {
            unchecked
            {
                int hash = 17;
                if (hashCodes != null)
                {
                    foreach (int code in hashCodes)
                    {
                        hash = hash * 31 + code;
                    }
                }

                return hash;
            }
        }

        /// <summary>Combines the hash codes of the values (null counts 0).</summary>
        public static int CombineHashCodes(params object[] values)
        {
            return CombineHashCodes(values == null ? null : values.Select(v => v == null ? 0 : v.GetHashCode()).ToArray());
        }

        /// <summary>Ordinal hash; null and "" give 0.</summary>
        public static int HashString(string value)
        {
            return string.IsNullOrEmpty(value) ? 0 : value.GetHashCode();
        }

        public static int HashNullableEnum<TEnum>(TEnum? value) where TEnum : struct, Enum
        {
            return value.HasValue ? value.Value.GetHashCode() : 0;
        }

        public static int HashArrayValues<T>(T[] values)
        {
            return HashEnumerableValues(values);
        }

        public static int HashEnumerableValues<T>(IEnumerable<T> values)
        {
            return HashEnumerableValues(values, null);
        }

        /// <summary>Order-independent hash of the elements; <paramref name="hashFunction"/> hashes one element (default: its GetHashCode).</summary>
        public static int HashEnumerableValues<T>(IEnumerable<T> values, Func<T, int> hashFunction)
        {
            if (values == null)
            {
                return 0;
            }

            Func<T, int> hash = hashFunction ?? (item => item == null ? 0 : EqualityComparer<T>.Default.GetHashCode(item));
            unchecked
            {
                int sum = 0;
                int count = 0;
                foreach (T item in values)
                {
                    sum += hash(item);
                    count++;
                }

                return count == 0 ? 0 : CombineHashCodes(count, sum);
            }
        }

        public static int HashDictionaryValues<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            return HashDictionaryValues(dictionary, null, null);
        }

        /// <summary>Order-independent hash of the key/value pairs, with optional hash functions for keys and values.</summary>
        public static int HashDictionaryValues<TKey, TValue>(IDictionary<TKey, TValue> dictionary, Func<TKey, int> keyHash, Func<TValue, int> valueHash)
        {
            if (dictionary == null)
            {
                return 0;
            }

            Func<TKey, int> hashKey = keyHash ?? (key => key == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(key));
            Func<TValue, int> hashValue = valueHash ?? (value => value == null ? 0 : EqualityComparer<TValue>.Default.GetHashCode(value));
            return HashEnumerableValues(dictionary, pair => CombineHashCodes(hashKey(pair.Key), hashValue(pair.Value)));
        }
    }
}
