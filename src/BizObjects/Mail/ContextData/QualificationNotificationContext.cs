/*
 * Holds the figures for a qualification status mail, alongside the mandator and the affected
 * user's details. These are the current and target yearly status, the required and delta contact
 * time as text, the current and following year, the qualification, an internal id and the manager.
 * The constructor takes the user details ready-made instead of building them from a user object.
 * ResourceLookup fetches the mandator on first use and keeps it for later lookups.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class QualificationNotificationContext : IQualificationNotificationContext, ICoordinatedMailContext
    {
        private string _actualYearlyStatus;
        private string _targetYearlyStatus;
        private string _qualificationCurrentMinTime;
        private string _deltaEducationTime;
        private int _currentYear;
        private int _followingYear;
        private string _qualification;
        private string _internalID;
        private string _manager;
        private Guid _mandatorId;
        private int _executingUserId;
        private UserBasicDetails _affectedUserDetails;
        private Guid? _itemId;
        private DateTime? _dateToSend;
        /// <summary>
        /// [NonSerialized] keeps the cached mandator out of serializers that honour the attribute;
        /// ResourceLookup reloads it whenever it is null.
        /// </summary>
        [NonSerialized] private Mandator _mandator;

        public QualificationNotificationContext(Guid mandatorId,
            string actualYearlyStatus,          //Current Yearly Status
            string targetYearlyStatus,          //Target yearly status at December 31st
            string qualificationCurrentMinTime, //Required Contact Time
            string deltaEducationTime,          //Delta Contact Time
            int currentYear,
            int followingYear,
            string qualification,
            string internalID,
            string manager,
            UserBasicDetails affectedUserDetails
            )
        {
            _mandatorId = mandatorId;
            _actualYearlyStatus = actualYearlyStatus;
            _targetYearlyStatus = targetYearlyStatus;
            _qualificationCurrentMinTime = qualificationCurrentMinTime;
            _deltaEducationTime = deltaEducationTime;
            _currentYear = currentYear;
            // Both years are passed in separately; the constructor does not derive followingYear
            // from currentYear.
            _followingYear = followingYear;
            _qualification = qualification;
            _internalID = internalID;
            _manager = manager;
            // The details object is stored by reference as passed; if the caller supplies null,
            // AffectedUserDetails returns null.
            _affectedUserDetails = affectedUserDetails;
        }

        public string ActualYearlyStatus => _actualYearlyStatus;

        public string TargetYearlyStatus => _targetYearlyStatus;

        public string QualificationCurrentMinTime => _qualificationCurrentMinTime;
        public string DeltaEducationTime => _deltaEducationTime;
        public int CurrentYear => _currentYear;
        public int FollowingYear => _followingYear;

        public string Qualification => _qualification;

        public string InternalID => _internalID;

        public string Manager => _manager;

        /// <summary>
        /// Maps a null item id to Guid.Empty so the non-nullable ItemId always has a value.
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
                // Loaded once per instance from MandatorId and then cached.
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
