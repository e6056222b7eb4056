// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Data;
using System.Globalization;

namespace WELRODOR.Utils.DateFormatting
{
    /// <summary>
    /// Writes a date or a date range per <see cref="DateRangeFormatOptions"/> (null options: the defaults):
    /// <list type="bullet">
    /// <item>one date: "date time" (the time is left out when the format has none or the time is midnight);</item>
    /// <item>start only / end only: the date, after ShortRangeFormatFromLabel / ShortRangeFormatToLabel when given;</item>
    /// <item>same day: "date time1{separator}time2{suffix}";</item>
    /// <item>different days: "date1 time1{suffix}{separator}date2 time2{suffix}", or the dates only with ExcludeTimeForSeparateDays;</item>
    /// <item>no dates: an empty string.</item>
    /// </list>
    /// </summary>
    public static class DateRangeFormatter
    {
        public static string FormatDateRange(DateTime? from, DateTime? to)
        {
            return FormatDateRange(from, to, null);
        }

        public static string FormatDateRange(DateTime? from, DateTime? to, DateRangeFormatOptions options)
        {
            options = options ?? new DateRangeFormatOptions();
            if (!from.HasValue && !to.HasValue)
            {
                return string.Empty;
            }

            if (!to.HasValue)
            {
                return WithLabel(options.ShortRangeFormatFromLabel, FormatDate(from.Value, options, true));
            }

            if (!from.HasValue)
            {
                string label = !string.IsNullOrEmpty(options.ShortRangeFormatToLabel)
                    ? options.ShortRangeFormatToLabel
                    : (options.ToDateSeparator ?? string.Empty).Trim();
                return WithLabel(label, FormatDate(to.Value, options, true));
            }

            string separator = options.ToDateSeparator ?? " - ";
            bool showTime = HasTimeFormat(options) && (from.Value.TimeOfDay != TimeSpan.Zero || to.Value.TimeOfDay != TimeSpan.Zero);
            if (from.Value.Date == to.Value.Date)
            {
                string day = FormatDate(from.Value, options, false);
                if (!showTime)
                {
                    return day;
                }

                return day + " " + FormatTime(from.Value, options) + separator + FormatTime(to.Value, options) + Suffix(options);
            }

            if (!showTime || options.ExcludeTimeForSeparateDays)
            {
                return FormatDate(from.Value, options, false) + separator + FormatDate(to.Value, options, false);
            }

            return FormatDate(from.Value, options, false) + " " + FormatTime(from.Value, options) + Suffix(options)
                + separator
                + FormatDate(to.Value, options, false) + " " + FormatTime(to.Value, options) + Suffix(options);
        }

        /// <summary>Range of two database values (DateTime, date text, null or DBNull).</summary>
        public static string FormatDateRange(object from, object to)
        {
            return FormatDateRange(from, to, null);
        }

        public static string FormatDateRange(object from, object to, DateRangeFormatOptions options)
        {
            return FormatDateRange(CommonHelper.GetDate(from), CommonHelper.GetDate(to), options);
        }

        /// <summary>Range of the columns <paramref name="fromColumn"/> and <paramref name="toColumn"/> of <paramref name="row"/> (missing columns count as no date).</summary>
        public static string FormatDateRange(DataRow row, string fromColumn, string toColumn)
        {
            return FormatDateRange(row, fromColumn, toColumn, null);
        }

        public static string FormatDateRange(DataRow row, string fromColumn, string toColumn, DateRangeFormatOptions options)
        {
            return FormatDateRange(CommonHelper.GetDate(row, fromColumn), CommonHelper.GetDate(row, toColumn), options);
        }

        private static bool HasTimeFormat(SingleDateFormatOptions options)
        {
            return !string.IsNullOrEmpty(options.TimeFormat);
        }

        private static CultureInfo Culture(SingleDateFormatOptions options)
        {
            return options.CultureInfo ?? CultureInfo.CurrentCulture;
        }

        private static string FormatDate(DateTime date, SingleDateFormatOptions options, bool withTime)
        {
            string text = date.ToString(string.IsNullOrEmpty(options.DateFormat) ? "d" : options.DateFormat, Culture(options));
            if (withTime && HasTimeFormat(options) && date.TimeOfDay != TimeSpan.Zero)
            {
                text += " " + FormatTime(date, options);
            }

            return text;
        }

        private static string FormatTime(DateTime date, SingleDateFormatOptions options)
        {
            return date.ToString(options.TimeFormat, Culture(options));
        }

        private static string Suffix(DateRangeFormatOptions options)
        {
            string suffix = options.RangeOClockSuffix;
            if (string.IsNullOrEmpty(suffix))
            {
                return string.Empty;
            }

            return char.IsWhiteSpace(suffix[0]) ? suffix : " " + suffix;
        }

        private static string WithLabel(string label, string text)
        {
            return string.IsNullOrEmpty(label) ? text : label.TrimEnd() + " " + text;
        }
    }
}
