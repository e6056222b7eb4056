/*
 * Mail context for the start of a calendar year. It adds an item name and an optional
 * certification window to the recipient, mandator and send date that CoordinatedMailContext holds.
 */
using System;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class CalendarYearlyBeginContext : CoordinatedMailContext
    {
        /// <summary>
        /// The three shared values go to the base constructor first, and the subclass properties
        /// are set afterwards. Their private setters keep them fixed from outside the class.
        /// </summary>
        public CalendarYearlyBeginContext(IAffectedUser affectedUser, Guid mandatorId, string itemName, DateTime? startOfCertification, DateTime? endOfCertification, DateTime? dateToSend = null)
            : base(affectedUser, mandatorId, dateToSend)
        {
            ItemName = itemName;
            StartOfCertification = startOfCertification;
            EndOfCertification = endOfCertification;
        }

        public string ItemName { get; private set; }
        public DateTime? StartOfCertification { get; private set; }
        public DateTime? EndOfCertification { get; private set; }
    }
}
