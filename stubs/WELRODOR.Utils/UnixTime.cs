// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;

namespace WELRODOR.Utils
{
    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since 1970-01-01 UTC. A date that is not UTC (Local or Unspecified) is taken as local time.</summary>
        public static long ToUnixTime(this DateTime date)
        {
            DateTime utc = date.Kind == DateTimeKind.Utc ? date : date.ToUniversalTime();
            return (long)Math.Floor((utc - Epoch).TotalSeconds);
        }
    }
}
