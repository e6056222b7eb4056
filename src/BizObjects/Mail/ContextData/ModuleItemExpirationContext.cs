/*
 * Describes a module item whose expiration a mail announces: the item name, expiration spans in
 * days and weeks, override dates and optional certification start and end, plus the
 * coordinated-mail ids. The constructor sets every value once through private setters; only
 * AffectedUserDetails can be written from outside. The Mandator property loads and caches the
 * mandator on demand. ResourceLookup and MandatorName both read through it, so whichever is called
 * first triggers the single fetch.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class ModuleItemExpirationContext : IModuleItemExpirationContext, ICoordinatedMailContext
    {
        private Mandator _mandator;

        public ModuleItemExpirationContext(string itemName, 
            string expirationTimeDays, 
            string expirationTimeWeeks, 
            string overrideDate, 
            string dayBeforeOverrideDate,
            Guid itemId,
            Guid mandatorId,
            int executingUserId,
            DateTime? dateToSend = null,
            DateTime? startOfCertification = null,
            DateTime? endOfCertification = null)
        {
            this.ItemName = itemName;
            // The expiration spans and override dates are stored as preformatted strings rather
            // than numbers or dates, so the caller chooses their text form.
            this.ExpirationTimeDays = expirationTimeDays;
            this.ExpirationTimeWeeks = expirationTimeWeeks;
            this.OverrideDate = overrideDate;
            this.DayBeforeOverrideDate = dayBeforeOverrideDate;
            this.ItemId = itemId;
            this.MandatorId = mandatorId;
            this.ExecutingUserId = executingUserId;
            this.DateToSend = dateToSend;
            this.StartOfCertification = startOfCertification;
            this.EndOfCertification = endOfCertification;
        }

        public string ItemName { get; private set; }

        public string ExpirationTimeDays { get; private set; }

        public string ExpirationTimeWeeks { get; private set; }

        public string OverrideDate { get; private set; }

        public string DayBeforeOverrideDate { get; private set; }

        public Guid ItemId { get; private set; }

        public Guid MandatorId { get; private set; }

        public int ExecutingUserId { get; private set; }

        public UserBasicDetails AffectedUserDetails { get; set; }

        public DateTime? DateToSend {get; private set; }

        /// <summary>
        /// Loaded on first access by MandatorId and cached in _mandator; ResourceLookup and
        /// MandatorName share it.
        /// </summary>
        public Mandator Mandator
        {
            get
            {
                if (_mandator == null)
                {
                    _mandator = BOMandator.GetMandator(MandatorId);
                }

                return _mandator;
            }
        }

        public string ResourceLookup(int languageId, string resourceKey)
        {            
            return this.Mandator.ResourceString(languageId, resourceKey);
        }

        public DateTime? StartOfCertification { get; private set; }

        public DateTime? EndOfCertification { get; private set; }

        /// <summary>
        /// Reads through Mandator, so calling it can trigger the mandator fetch.
        /// </summary>
        public string MandatorName => Mandator.Name;
    }
}
