// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Extension-method forms of the <see cref="CommonHelper"/> conversions, for values read from DataRows, scalar
    /// results, query strings and XML attributes.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>Integer value, 0 when null/DBNull/not convertible (the callers assign it to int).</summary>
        public static int GetInt(this object value)
        {
            return CommonHelper.GetInt(value) ?? 0;
        }

        /// <summary>Integer value of a text, null when it is empty or no integer (callers read <c>.Value</c>).</summary>
        public static int? GetInt(this string value)
        {
            return CommonHelper.GetInt(value);
        }

        public static int GetInt(this object value, int defaultValue)
        {
            return CommonHelper.GetInt(value, defaultValue);
        }

        public static Guid GetGuid(this object value)
        {
            return CommonHelper.GetGuid(value);
        }

        public static Guid GetGuid(this object value, Guid defaultValue)
        {
            return CommonHelper.GetGuid(value, defaultValue);
        }

        public static Guid? GetGuidNullable(this object value)
        {
            return CommonHelper.GetGuidNullable(value);
        }

        public static DateTime? GetDate(this object value)
        {
            return CommonHelper.GetDate(value);
        }

        public static bool GetBool(this object value)
        {
            return CommonHelper.GetBool(value);
        }

        public static bool GetBool(this object value, bool defaultValue)
        {
            return CommonHelper.GetBool(value, defaultValue);
        }

        /// <summary>See <see cref="CommonHelper.GetDurationString"/>.</summary>
        public static string GetDurationString(this int duration, bool valueInMinutes)
        {
            return CommonHelper.GetDurationString(duration, valueInMinutes);
        }

        /// <summary>See <see cref="CommonHelper.GetDateWithBuffer"/>.</summary>
        public static DateTime GetDateWithBuffer(this DateTime date, int? bufferDays, int direction)
        {
            return CommonHelper.GetDateWithBuffer(date, bufferDays, direction);
        }

        /// <summary>See <see cref="CommonHelper.GetDateWithBuffer"/>; null stays null.</summary>
        public static DateTime? GetDateWithBuffer(this DateTime? date, int? bufferDays, int direction)
        {
            return date.HasValue ? CommonHelper.GetDateWithBuffer(date.Value, bufferDays, direction) : (DateTime?)null;
        }

        /// <summary>Runs <paramref name="action"/> with the value when there is one.</summary>
        public static void IfNotNull<T>(this T? value, Action<T> action) where T : struct
        {
            if (value.HasValue && action != null)
            {
                action(value.Value);
            }
        }
    }
}
