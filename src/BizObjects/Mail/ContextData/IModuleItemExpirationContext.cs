/*
 * Adds an item's expiration data to the mail context: day and week durations, an override date and
 * the day before it, and a mandator name.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IModuleItemExpirationContext : ICoordinatedMailContext
    {
        string ItemName { get; }

        string ExpirationTimeDays { get; }

        string ExpirationTimeWeeks { get; }

        string OverrideDate { get; }

        string DayBeforeOverrideDate { get; }

        /// <summary>
        /// Certification start and end are nullable DateTimes, unlike the string dates above.
        /// </summary>
        DateTime? StartOfCertification { get; }

        DateTime? EndOfCertification { get; }

        string MandatorName { get; }
    }
}
