/*
 * Carries the data for an appointment reminder mail: title, start and end, description, location,
 * two URLs, the owning mandator id, the recipient's basic details and an optional send date. Mail
 * code reads these through IAppointmentsReminderContext. It calls ResourceLookup to translate
 * texts, which loads the mandator on first use and reuses it afterwards.
 */
using System;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class AppointmentsReminderContext : IAppointmentsReminderContext
    {
        private string _appointmentTitle;
        private DateTime? _appointmentStart;
        private DateTime? _appointmentEnd;
        private string _appointmentDescription;
        private string _appointmentLocation;
        private string _appointmentUrl;
        private string _appointmentStarterURL;
        private Guid? _itemId;
        private Guid _mandatorId;
        private int _executingUserId;
        private UserBasicDetails _affectedUserDetails;
        private DateTime? _dateToSend;
        /// <summary>
        /// [NonSerialized] keeps the cached mandator out of serialized copies, so a deserialized
        /// instance starts with null here and ResourceLookup loads it again.
        /// </summary>
        [NonSerialized]
        private Mandator _mandator;

        /// <summary>
        /// ItemId and ExecutingUserId are not among the arguments, and a null dateToSend leaves the
        /// send time open.
        /// </summary>
        public AppointmentsReminderContext(string appointmentTitle, DateTime? appointmentStart, DateTime? appointmentEnd, string appointmentDescription, string appointmentLocation, string appointmentUrl, string appointmentStarterURL, Guid mandatorId, UserBasicDetails affectedUserDetails, DateTime? dateToSend = null)
        {
            _appointmentTitle = appointmentTitle;
            _appointmentStart = appointmentStart;
            _appointmentEnd = appointmentEnd;
            _appointmentDescription = appointmentDescription;
            _appointmentLocation = appointmentLocation;
            _appointmentUrl = appointmentUrl;
            _appointmentStarterURL = appointmentStarterURL;
            _mandatorId = mandatorId;
            _affectedUserDetails = affectedUserDetails;
            _dateToSend = dateToSend;
        }

        public string AppointmentTitle => _appointmentTitle;

        public DateTime? AppointmentStart => _appointmentStart;

        public DateTime? AppointmentEnd => _appointmentEnd;

        public string AppointmentDescription => _appointmentDescription;

        public string AppointmentLocation => _appointmentLocation;

        public string AppointmentUrl => _appointmentUrl;

        public string AppointmentStarterURL => _appointmentStarterURL;

        /// <summary>
        /// Maps a missing item id to Guid.Empty so callers always get a non-nullable Guid.
        /// </summary>
        public Guid ItemId => _itemId ?? Guid.Empty;

        public Guid MandatorId => _mandatorId;

        public int ExecutingUserId => _executingUserId;

        /// <summary>
        /// Unlike the other members this property is settable, so the recipient details can be
        /// replaced after construction.
        /// </summary>
        public UserBasicDetails AffectedUserDetails { get { return _affectedUserDetails; } set { _affectedUserDetails = value; } }

        public DateTime? DateToSend => _dateToSend;

        /// <summary>
        /// The first call fetches the mandator by MandatorId through BOMandator.GetMandator and
        /// caches it. Later calls reuse that instance and resolve the key in the requested language
        /// through it.
        /// </summary>
        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }
            return _mandator.ResourceString(languageId, resourceKey);
        }
    }

}
