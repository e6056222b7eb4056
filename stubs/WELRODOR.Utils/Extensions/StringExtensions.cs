// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Collections.Generic;

namespace WELRODOR.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>null for a null or empty string, the string otherwise.</summary>
        public static string NullIfEmpty(this string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary><paramref name="substitute"/> when <paramref name="value"/> equals <paramref name="when"/>, else the value itself.</summary>
        public static T SubstituteWhen<T>(this T value, T when, T substitute)
        {
            return EqualityComparer<T>.Default.Equals(value, when) ? substitute : value;
        }
    }
}
