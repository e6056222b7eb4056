/*
 * Holds the data for a requalification reminder: the item id and name, the mandator id and name,
 * the required education time, and the qualification with its due date. It also holds the
 * executing user, ready-made user details and an optional send date. Everything is fixed at
 * construction except AffectedUserDetails, which has a public setter. ResourceLookup loads the
 * mandator on demand and caches it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class RequalificationNotificationContext : IRequalificationNotificationContext, ICoordinatedMailContext
    {
        private string _itemName;
        /// <summary>
        /// The mandator name is passed in as text rather than read from the loaded Mandator, so
        /// reading it needs no mandator fetch.
        /// </summary>
        private string _mandatorName;
        private int _educationTime;
        private string _qualification;
        private DateTime? _requalificationDate;
        private Guid _mandatorId;
        private int _executingUserId;
        private UserBasicDetails _affectedUserDetails;
        private Guid? _itemId;
        private DateTime? _dateToSend;
        [NonSerialized] private Mandator _mandator;

        public RequalificationNotificationContext(Guid? itemId,
            string itemName,
            Guid mandatorId,
            string mandatorName,
            int educationTime,
            string qualification,
            DateTime? requalificationDate,
            int executingUserId,
            UserBasicDetails affectedUserDetails,
            DateTime? dateToSend = null
            )
        {
            // A null item id is kept as null here and turned into Guid.Empty only when ItemId is
            // read.
            _itemId = itemId;
            _itemName = itemName;
            _mandatorId = mandatorId;
            _mandatorName = mandatorName;
            _educationTime = educationTime;
            _qualification = qualification;
            _requalificationDate = requalificationDate;
            _executingUserId = executingUserId;
            _affectedUserDetails = affectedUserDetails;
            _dateToSend = dateToSend;
        }

        public string ItemName => _itemName;
        public string MandatorName => _mandatorName;

        public int EducationTime => _educationTime;

        public string Qualification => _qualification;

        public DateTime? RequalificationDate => _requalificationDate;

        /// <summary>
        /// Example: built with itemId null, ItemId returns Guid.Empty; built with a value, it
        /// returns that value.
        /// </summary>
        public Guid ItemId => !_itemId.HasValue ? Guid.Empty : _itemId.Value;

        public Guid MandatorId => _mandatorId;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails
        {
            get { return _affectedUserDetails; }
            set { _affectedUserDetails = value; }
        }

        public DateTime? DateToSend => _dateToSend;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                // Fetched once by MandatorId, then reused for all later lookups.
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
