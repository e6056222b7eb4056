/*
 * Changes the hybrid participation type of one selected learner. CanExecute needs exactly one
 * selected user in booked, invited, acknowledged or waiting status. Execute first updates the
 * Teams meeting when exactly one selected user's status is at or above booked: switching to online
 * adds the selected users as attendees, and any other type removes them. It then registers, in one
 * transaction, a NoAction training action carrying the new participation type for each selected
 * user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using Microsoft.Graph;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.MsTeams;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingActionUserParticipationTypeChange : TrainingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionUserParticipationTypeChange));

        public TrainingActionUserParticipationTypeChange(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
        }

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.USER_PARTICIPATION_TYPE_CHANGE;

        public override bool CanExecute
        {
            get
            {
                // The four statuses are counted together. One user in any of them passes, and a
                // second user in any of them fails.
                var count = TrainingActionContext.SelectedUsers
                    .Where(u => u.BookingStatus == BOTraining.BookingStatus.S30_BOOKED || u.BookingStatus == BOTraining.BookingStatus.S50_INVITED ||
                                u.BookingStatus == BOTraining.BookingStatus.S55_INVITATION_ACKNOWLEDGED || u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING)
                    .Count();

                return count == 1;
            }
        }

        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not currently available.");
            }

            if (TrainingActionContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>("Training ID in context was empty.");
            }

            // This mandator's Teams settings are used both for adding and for removing attendees.
            var actionMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);

            Dictionary<int, MeetingParticipantInfo> updatedAzureAttendeesByUserId = new Dictionary<int, MeetingParticipantInfo>();

            var validUpdatedAttendees = new List<MeetingParticipantInfo>();
            HashSet<int> invalidUserIds = new HashSet<int>();

            var meetingValidator = new MsTeamsTrainingValidator();

            // This compares enum values, so it counts users whose status is booked or higher. With
            // none or several such users, the meeting is left untouched and only the registration
            // below runs.
            if (TrainingActionContext.SelectedUsers.Count(u => u.BookingStatus >= BOTraining.BookingStatus.S30_BOOKED) == 1)
            {
                if (TrainingActionContext.HybridParticipation == BOTraining.HybridParticipation.Online)
                {
                    //If we have a different participation type, we have to patch the meeting , b/c we remove/attend people not by status but
                    //by whether they are current attendees or not...
                    var meetingUpdateResult = meetingValidator.TryAddingAttendees(actionMandator.VeldabexSettings.Features.MSTeams, TrainingActionContext.TrainingData.ExternalLink,
                        TrainingActionContext.SelectedUsers.Select(u => u.UserId), out validUpdatedAttendees);

                    if (!meetingUpdateResult.Success)
                    {
                        // A failed add stops the change before anything is registered and returns
                        // the localized Teams error text in the result.
                        return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult
                        {
                            Description = ExecutingUserResourceLookup("AdminTool.Inhalt.Trainings.UserList.Message.MsTeamsUpdateError")
                        });
                    }

                    updatedAzureAttendeesByUserId = meetingUpdateResult.Value ?? new Dictionary<int, MeetingParticipantInfo>();
                    invalidUserIds = new HashSet<int>(updatedAzureAttendeesByUserId
                        .Where(pair => validUpdatedAttendees.Contains(pair.Value, OnlineMeetingComparer.ParticipantUpnAzureIdComparer))
                        .Select(pair => pair.Key));
                }
                else
                {
                    // Removal errors are logged and swallowed. Switching away from online
                    // therefore still registers the new type even when the meeting could not be
                    // updated.
                    try
                    {
                        meetingValidator.TryRemovingAttendees(actionMandator.VeldabexSettings.Features.MSTeams, TrainingActionContext.TrainingData.ExternalLink,
                            TrainingActionContext.SelectedUsers.Select(u => u.UserId), out validUpdatedAttendees);
                    }
                    catch(Exception meetingUpdateEx)
                    {
                        log.Error("MS Teams meeting update failed while trying to remove Attendees.", meetingUpdateEx);
                    }
                }

            }

            bool success = true;
            using (TransactionScope scope = new TransactionScope())
            {
                // success is combined with &= so every user is still attempted after a failure. A
                // single empty Guid leaves the scope uncompleted and rolls back all of the
                // registrations.
                foreach (MailRecipient recipient in TrainingActionContext.SelectedUsers)
                {
                    // The new participation type is passed in the slot after the organisation
                    // unit, which stays null here.
                    success &= (Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                        BOTrainingAction.ActionType.NoAction, TrainingActionContext.ItemId,
                        noCreditpoints: false, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, null,
                        TrainingActionContext.HybridParticipation, null) != Guid.Empty);
                }

                if (success)
                {
                    scope.Complete();
                }
            }

            if (!success)
            {
                return Result.Fail<ItemBookingActionResult>("Failed to execute user training participation type change status action.");
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
