namespace Veldabex.BizObjects.Mail.PlaceholderFormatters
{
    /// <summary>
    /// This class is used to create the right object instace depending on the Type actively set.
    /// e.g. MailPlaceholderFormatterTypes.DateRangePlaceholderFormatter - currently we used only for DateRange for the time being.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class PlaceholderFormatterFactory
    {
        /// <summary>
        /// Always returns a DateRangePlaceholderFormatter, whatever formatterTypes holds.
        /// </summary>
        public static IPlaceholderFormatter GetPlaceholderFormatter(MailPlaceholderFormatterTypes formatterTypes, ResourceStringFormat MandatorResourceStringFormat)
        {
            return new DateRangePlaceholderFormatter(MandatorResourceStringFormat);
        }
    }
}
