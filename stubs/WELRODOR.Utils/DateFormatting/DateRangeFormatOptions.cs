// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
namespace WELRODOR.Utils.DateFormatting
{
    /// <summary>How a date range is written by <see cref="DateRangeFormatter"/>.</summary>
    public class DateRangeFormatOptions : SingleDateFormatOptions
    {
        /// <summary>Between start and end (default " - ").</summary>
        public string ToDateSeparator { get; set; } = " - ";

        /// <summary>Written after the times of a range (e.g. "Uhr"); empty for none.</summary>
        public string RangeOClockSuffix { get; set; } = string.Empty;

        /// <summary>When start and end are on different days, write the dates only.</summary>
        public bool ExcludeTimeForSeparateDays { get; set; }

        /// <summary>Written before the date of a range that has only a start (e.g. "from").</summary>
        public string ShortRangeFormatFromLabel { get; set; }

        /// <summary>Written before the date of a range that has only an end (e.g. "until").</summary>
        public string ShortRangeFormatToLabel { get; set; }
    }
}
