/*
 * Turns a start and end DateTime into a localized date-range string through a mandator
 * resource-format delegate given at construction. It picks a single-day or multi-day resource key
 * by comparing the calendar dates. Bad input is logged and gives an empty string instead of an
 * exception.
 */
using System;
using System.Reflection;
using log4net;

namespace Veldabex.BizObjects.Mail.PlaceholderFormatters
{
    /// <summary>
    /// This class/object is used to format the dateRange Placeholder based on startdDate-endDate.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DateRangePlaceholderFormatter : IPlaceholderFormatter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private ResourceStringFormat _mandatorResourceStringFormat;

        public DateRangePlaceholderFormatter(ResourceStringFormat mandatorResourceStringFormat)
        {
            _mandatorResourceStringFormat = mandatorResourceStringFormat;
        }

        public string FormatPlaceholderValue(int languageId, params object[] args)
        {
            string formatedDateRange = string.Empty;

            // At least two args are needed. With more than two, the middle ones are ignored,
            // because the start is read from the first arg and the end from the last.
            if (args == null || args.Length < 2)
            {
                log.Error("DateTime arguments for the startDate and endDate are not provided! Those arguments are necessary to calculate dateRange string calculation!");
                return formatedDateRange;
            }

            // The as-cast gives null for anything that is not a boxed DateTime, so a date passed
            // as a string fails the HasValue check below.
            DateTime? startDate = args[0] as DateTime?;
            DateTime? endDate = args[args.Length-1] as DateTime?;
            if (!startDate.HasValue || !endDate.HasValue)
            {
                log.Error("Provided DateTime arguments for the startDate and endDate are not DateTime type or has no value at all!");
                return formatedDateRange;
            }

            // Only the Date part is compared. For example, 09:00 to 17:00 on the same day takes
            // the SingleDay key, which receives start, start and end as its format arguments.
            if (startDate.Value.Date == endDate.Value.Date)
            {
                formatedDateRange = _mandatorResourceStringFormat(languageId, "MailTemplate.Placeholder.DateRange.SingleDay", new object[]{ startDate.Value, startDate.Value, endDate.Value });
            }
            else
            {
                formatedDateRange = _mandatorResourceStringFormat(languageId, "MailTemplate.Placeholder.DateRange.MultiDays", new object[] { startDate.Value, endDate.Value});
            }

            return formatedDateRange;
        }
    }
}
