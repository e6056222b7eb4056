namespace Veldabex.Core.Constants
{
    /// <summary>
    /// Font icon class names
    /// </summary>
    public static class FontIconClassName
    {
        /// <summary>
        /// Kendo calendar
        /// </summary>
        public const string KendoCalendar = "k-icon k-i-calendar";
    }
}
