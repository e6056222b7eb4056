// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Globalization;

namespace WELRODOR.Utils.DateFormatting
{
    /// <summary>How one date is written.</summary>
    public class SingleDateFormatOptions
    {
        /// <summary>Date format string (default "dd.MM.yyyy"); empty means the culture's short date pattern.</summary>
        public string DateFormat { get; set; } = "dd.MM.yyyy";

        /// <summary>Time format string (default "HH:mm"); null or empty means no time is written.</summary>
        public string TimeFormat { get; set; } = "HH:mm";

        /// <summary>Culture for month/day names; null means the current culture.</summary>
        public CultureInfo CultureInfo { get; set; }
    }
}
