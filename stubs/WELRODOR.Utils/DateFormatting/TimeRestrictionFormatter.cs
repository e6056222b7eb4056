// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;

namespace WELRODOR.Utils.DateFormatting
{
    /// <summary>Text of a time restriction (an availability period), localised through a resource lookup.</summary>
    public static class TimeRestrictionFormatter
    {
        private const string DateFormatKey = "ShortDateFormatString";
        private const string TimeFormatKey = "TimeOnlyString";
        private const string FromKey = "LearnerDesktop.ToggleControl.Text.RestrictedFrom";
        private const string TillKey = "LearnerDesktop.ToggleControl.Text.RestrictedTill";

        /// <summary>
        /// "from {start}", "till {end}" or "{start} - {end}" with the texts and the short date/time formats that
        /// <paramref name="resourceLookup"/> returns for the Veldabex resource keys; empty when there is no restriction.
        /// </summary>
        public static string TimeRestriction(DateTime? start, DateTime? end, Func<string, string> resourceLookup)
        {
            if (!start.HasValue && !end.HasValue)
            {
                return string.Empty;
            }

            Func<string, string> lookup = resourceLookup ?? (key => null);
            DateRangeFormatOptions options = new DateRangeFormatOptions
            {
                ShortRangeFormatFromLabel = lookup(FromKey),
                ShortRangeFormatToLabel = lookup(TillKey),
                ExcludeTimeForSeparateDays = true
            };

            string dateFormat = lookup(DateFormatKey);
            if (!string.IsNullOrEmpty(dateFormat))
            {
                options.DateFormat = dateFormat;
            }

            string timeFormat = lookup(TimeFormatKey);
            if (!string.IsNullOrEmpty(timeFormat))
            {
                options.TimeFormat = timeFormat;
            }

            return DateRangeFormatter.FormatDateRange(start, end, options);
        }
    }
}
