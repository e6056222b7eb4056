/*
 * Carries booking details for a training mail, plus the coordinated-mail ids. These are the
 * training action data, room, hotel and training-location parking, overnight stay, media type, and
 * optional training and organizer ids. The constructor sets everything once through private
 * setters, except AffectedUserDetails, which callers assign. ResourceLookup loads the mandator on
 * first use and caches it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class TrainingBookingContext : ITrainingBookingContext, ICoordinatedMailContext, ITrainingContext
    {
        private DateTime? _dateToSend;

        private Mandator _mandator;

        /// <summary>
        /// mediaType and overnightStay default to empty strings rather than null, so their
        /// properties are non-null unless a caller passes null explicitly.
        /// </summary>
        public TrainingBookingContext(TrainingActionContextData trainingData,
            string rooom,
            string hotelParking,
            string trainingLocationParking,
            Guid itemId,
            Guid mandatorId,
            int executingUserId,
            string mediaType = "",
            string overnightStay = "",
            DateTime? dateToSend = null,
            Guid? trainingId = null,
            Guid? organizerId = null)
        {
            TrainingData = trainingData;
            Rooom = rooom;
            HotelParking = hotelParking;
            TrainingLocationParking = trainingLocationParking;
            ItemId = itemId;
            MandatorId = mandatorId;
            ExecutingUserId = executingUserId;
            MediaType = mediaType;
            OvernightStay = overnightStay;
            // The send date lives in a backing field behind a getter-only property; the other
            // values use private setters.
            _dateToSend = dateToSend;
            TrainingId = trainingId;
            OrganizerId = organizerId;
        }

        public TrainingActionContextData TrainingData { get; private set; }

        public string Rooom { get; private set; }

        public string HotelParking { get; private set; }

        public string OvernightStay { get; private set; }

        public string TrainingLocationParking { get; private set; }

        public Guid ItemId { get; private set; }

        public Guid MandatorId { get; private set; }

        public int ExecutingUserId { get; private set; }

        /// <summary>
        /// The constructor does not set this; it stays null until a caller assigns it.
        /// </summary>
        public UserBasicDetails AffectedUserDetails { get; set; }

        public string MediaType { get; private set; }

        public DateTime? DateToSend { get { return _dateToSend; } }

        public Guid? TrainingId { get; private set; }

        public Guid? OrganizerId { get; private set; }

        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                // Fetched by MandatorId on first use and reused afterwards.
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
