/*
 * Adds a seminar and the training to the mail context, with its dates preformatted as strings.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingNotificationContext : ICoordinatedMailContext
    {
        string Seminar { get; }

        /// <summary>
        /// Dates come as full, date-only and range strings, plus a week count.
        /// </summary>
        string StartDate { get; }

        string EndDate { get; }

        string StartDateOnly { get; }

        string EndDateOnly { get; }

        string DateRange { get; }

        string DateRangeOld { get; }

        string WeekCount { get; }

        BOTrainingAction.Training Training { get; }
    }
}
