/*
 * Wraps a training model with everything a training-related mail may need, plus the
 * coordinated-mail ids. This covers the action type, a single participant or a list of participant
 * ids, a reason, media type, preconditions, participant and trainer text, optional training and
 * organizer ids, a URL root and a virtual session link. One constructor fixes all values, and
 * every argument after the first four is optional. When an affected user id is given,
 * AffectedUserDetails starts as a stub holding only that id. ResourceLookup and MandatorName share
 * one mandator loaded on demand, so whichever runs first performs the fetch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class TrainingModelContext : ITrainerNotificationContext, ITrainingModelContext, ICoordinatedMailContext, ITrainingContext, IUrlRootContext, IVirtualTrainingContext
    {
        #region Private Fields
        private BOTrainingAction.Training _trainingModel;
        private Guid _itemId;
        private Guid _mandatorId;
        private Guid? _trainingId;
        private Guid? _organizerId;
        private int _executingUserId;
        private int? _affectedUserId;
        private int? _participantId;
        private List<int> _participantIDList;
        private string _reason;
        private string _mediaType;
        private string _preconditions;
        private string _participants;
        private string _trainer;
        private BOTrainingAction.ActionType _actionType;
        private DateTime? _dateToSend;
        private Mandator _mandator;
        #endregion

        /// <summary>
        /// Optional arguments default to null, except actionType, which defaults to
        /// ActionType.NoAction, and reason and mediaType, which default to empty strings.
        /// </summary>
        public TrainingModelContext(BOTrainingAction.Training trainingModel,
            Guid itemId,
            Guid mandatorId,
            int executingUserId,
            BOTrainingAction.ActionType actionType = BOTrainingAction.ActionType.NoAction,
            int? participantId = null,
            List<int> participantIDList = null,
            string reason = "",
            string mediaType = "",
            int? affectedUserId = null,
            string preconditions = null,
            string participants = null,
            string trainer = null,
            DateTime? dateToSend = null,
            Guid? trainingId = null,
            Guid? organizerId = null,
            string urlRoot = null,
            string virtualSessionLink = null)
        {
            _trainingModel = trainingModel;
            _itemId = itemId;
            _mandatorId = mandatorId;
            _executingUserId = executingUserId;
            _actionType = actionType;
            _participantId = participantId;
            // The participant list is stored by reference, so later changes the caller makes to
            // that list show through ParticipantIDList.
            _participantIDList = participantIDList;
            _reason = reason;
            _mediaType = mediaType;
            _affectedUserId = affectedUserId;
            _preconditions = preconditions;
            _participants = participants;
            _trainer = trainer;
            _dateToSend = dateToSend;
            _trainingId = trainingId;
            _organizerId = organizerId;

            // Only the user id is filled in; names, email and language stay unset. Without
            // affectedUserId, AffectedUserDetails remains null until assigned. Example:
            // affectedUserId 17 gives details with UserId 17.
            if (affectedUserId.HasValue)
            {
                AffectedUserDetails = new UserBasicDetails
                {
                    UserId = affectedUserId.Value
                };
            }

            // UrlRoot has a private setter and VirtualSessionLink is get-only, so both are fixed
            // after construction.
            UrlRoot = urlRoot;
            VirtualSessionLink = virtualSessionLink;
        }

        #region Properties
        public BOTrainingAction.Training TrainingModel
        {
            get
            {
                return _trainingModel;
            }
        }

        public Guid ItemId
        {
            get { return _itemId; }
        }

        public Guid? TrainingId { get { return _trainingId; } }
        public Guid? OrganizerId { get { return _organizerId; } }

        public Guid MandatorId
        {
            get
            {
                return _mandatorId;
            }
        }

        public int ExecutingUserId
        {
            get
            {
                return _executingUserId;
            }
        }

        public UserBasicDetails AffectedUserDetails { get; set; }

        public int? ParticipantId
        {
            get { return _participantId; }
        }

        /// <summary>
        /// Exposes the stored action type, which is NoAction when the caller gave none.
        /// </summary>
        public BOTrainingAction.ActionType TrainingActionType => _actionType;

        public List<int> ParticipantIDList => _participantIDList;

        public string Reason => _reason;
        public string MediaType => _mediaType;
        public string Preconditions => _preconditions;
        public int? AffectedUserId => _affectedUserId;

        public string Participants => _participants;
        public string Trainer => _trainer;

        public DateTime? DateToSend => _dateToSend;
        public string UrlRoot { get; private set; }
        public string VirtualSessionLink { get; }
        #endregion
        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                // Whichever of this method or MandatorName runs first loads the mandator; later
                // calls reuse it.
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }

        /// <summary>
        /// Repeats ResourceLookup's on-demand load so either entry point can be the first to fetch
        /// the mandator, then returns its Name.
        /// </summary>
        public string MandatorName()
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.Name;
        }
    }
}
