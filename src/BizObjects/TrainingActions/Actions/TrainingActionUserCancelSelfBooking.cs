/*
 * Cancels the executing learner's own booking for a training. CanExecute limits this to a learner
 * whose mandator allows learner interaction, before the cancellation deadline and the start, and
 * who appears exactly once as booked, invited or invitation-acknowledged. For Teams or hybrid
 * trainings, Execute removes the participant from the online meeting before any database work and
 * fails with a localized technical error if that step fails. The booking changes then run in a
 * TransactionScope, where virtual-room cancel, action registration, overnight-option reset, action
 * logging, unregistration and mails happen in that order. On an exception it tries to re-add
 * meeting participants. After the scope closes it can advance the waiting list automatically.
 */
using System.Linq;
using System.Transactions;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.MsTeams;
using System.ComponentModel.DataAnnotations;
using Veldabex.BizObjects.TrainingActions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph;
using Veldabex.BizObjects.WaitingListAdvancement;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionUserCancelSelfBooking : TrainingActionBase
    {
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;
        /// <summary>
        /// Logger shared by all instances, used for errors that are recorded without failing the
        /// action and for the exception path.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TrainingActionUserCancelSelfBooking));

        public override BOTrainingAction.ActionType ActionType
        {
            get { return BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING; }
        }

        public TrainingActionUserCancelSelfBooking(TrainingActionContext trainingActionContext)
            : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        public TrainingActionUserCancelSelfBooking(TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser,
            ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar, IMailSenderFactory<ITrainingActionContext> trainingActionMailManager)
            : base(trainingActionContext, trainingActionRegistrar, bookingRegistrar)
        {
            TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
        }


        /// <summary>
        /// Example: a booked learner with a latest cancellation date of yesterday gets false even
        /// though the start date is still ahead. A learner listed twice with qualifying statuses
        /// also gets false, since the count must be exactly 1.
        /// </summary>
        public override bool CanExecute
        {
            get
            {
                return !TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId).DisableTrainingsLearnerInteraction
                       && TrainingActionContext.TrainingData != null && (!TrainingActionContext.TrainingData.LatestCancellation.HasValue || TrainingActionContext.TrainingData.LatestCancellation > DateTime.Now)
                       && (!TrainingActionContext.TrainingData.StartDate.HasValue || TrainingActionContext.TrainingData.StartDate > DateTime.Now)
    && TrainingActionContext.SelectedUsers.Where(u => (u.BookingStatus == BOTraining.BookingStatus.S30_BOOKED
                                                 || u.BookingStatus == BOTraining.BookingStatus.S50_INVITED
                                                 || u.BookingStatus == BOTraining.BookingStatus.S55_INVITATION_ACKNOWLEDGED)
                                                 && u.UserId == TrainingActionExecutingUser.UserId(TrainingActionContext.ExecutingUserLogon)).Count() == 1;
            }
        }

        public override Result<ItemBookingActionResult> Execute()
        {
            // Assigned only in the exception handler, where it holds the participants handed back
            // to the meeting manager.
            IEnumerable<MeetingParticipantInfo> attendeesToAdd;
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not currently available.");
            }

            if (TrainingActionContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>("Training ID in context was empty.");
            }

            if (TrainingActionContext.TrainingData.OrganizerId == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            // CanExecute counts only matching users, but this check counts the whole selection.
            // Example: the executor (booked) plus one other user passes CanExecute and still fails
            // here with a count of 2.
            if (TrainingActionContext.SelectedUsers == null || TrainingActionContext.SelectedUsers.Count != 1)
            {
                var users = TrainingActionContext.SelectedUsers?? new List<MailRecipient>();
                return Result.Fail<ItemBookingActionResult>("Expected only a single user for this action, but instead found {0} users: with Ids ({1})", users.Count, string.Join(", ", users.Select(u => u.UserId)));
            }

            // Internally we know that the target user list contains only one user id. This is safe because
            // of the above null check
            var recipient = TrainingActionContext.SelectedUsers.Single();
            // All three senders are built whether or not notifications are skipped; they are used
            // only when the skip flag is off.
            var userCancelMail = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.Command.CANCEL", TrainingActionContext);
            var adminCancelMail = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.User.Command.CANCEL", TrainingActionContext);
            var calendarCancelMail = _trainingActionMailManager.GetMailSender("Process.Inhalt.Trainings.UserList.CANCEL.ICS.CANCEL", TrainingActionContext);

            var sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
            // Both collections start empty so the exception handler can use them for non-Teams
            // trainings too; in that case the set difference is empty.
            Dictionary<int,MeetingParticipantInfo> removedAttendeesDetails = new Dictionary<int, MeetingParticipantInfo>();
            List<MeetingParticipantInfo> confirmedRemovedAttendees = new List<MeetingParticipantInfo>();
            // If the training is a Teams training we must attempt to remove the participant from the meeting
            if (TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid)
            {
                var validator = new MsTeamsTrainingValidator();

                // The attempt's Value maps user ids to the participant details fetched from the
                // meeting, and the out list holds the participants reported as removed.
                var removeAttendeesAttempt = validator.TryRemovingAttendees(
                    sendingMandator.VeldabexSettings.Features.MSTeams, 
                    TrainingActionContext.TrainingData.ExternalLink,
                    new[] { recipient.UserId },
                    out confirmedRemovedAttendees);

                if (!removeAttendeesAttempt.Success)
                {
                    // The detailed error goes to the log, while the learner gets only the
                    // localized technical-error text in their own language.
                    log.Error(removeAttendeesAttempt.Error ??
                              $"Unknown error when trying to remove recipient userID: {recipient.UserId} as attendee.");

                    return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult()
                    {
                        Description = sendingMandator.ResourceString(recipient.LanguageId,
                            "LearnerDesktop.BookTraining.TechnicalError"),
                    });
                }

                // A null Value becomes an empty dictionary, so the key check below fails the
                // action instead of throwing.
                removedAttendeesDetails = removeAttendeesAttempt.Value ?? new Dictionary<int, MeetingParticipantInfo>();
                
                // If attendee details were pulled from the meeting we expect that the participant has
                // been removed and should cross check that.
                if (!removedAttendeesDetails.ContainsKey(recipient.UserId) ||
                    confirmedRemovedAttendees.Contains(removedAttendeesDetails[recipient.UserId],
                        OnlineMeetingComparer.ParticipantUpnAzureIdComparer))
                {
                    // Returns the same localized technical-error description as a failed removal
                    // attempt.
                    return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult()
                    {
                        Description = sendingMandator.ResourceString(recipient.LanguageId,
                            "LearnerDesktop.BookTraining.TechnicalError"),
                    });
                }
            }
            
            bool success = true;
            string nondescriptMessage = string.Empty;
            // Work inside the scope commits only when Complete is reached. Any early return or
            // exception disposes the scope without Complete, so the transaction is rolled back.
            using (TransactionScope scope = new TransactionScope())
            {
                try
                {
                    var executingUser = TrainingActionExecutingUser.ExecutingUser(TrainingActionContext.ExecutingUserLogon);
                    if (TrainingActionContext.TrainingData.IsVirtual)
                    {
                        // A failed virtual-room cancel does not stop the booking cancellation; its
                        // error text is collected and returned later as a warning.
                        var oVTOperation = CancelUserInVitero(executingUser, sendingMandator);
                        if (oVTOperation.Failure)
                        {
                            nondescriptMessage += oVTOperation.Error;
                        }
                    }

                    var actionId = Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                        BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING, TrainingActionContext.ItemId, noCreditpoints: false,
                        TrainingActionContext.Reason, TrainingActionContext.Expectations);

                    //delete the all saved overnight options
                    if (!BOTraining.SaveOvernightOption(TrainingActionContext.ItemId, recipient.UserId, null, null,
                            BOTraining.OvernightOption.NotSpecified))
                    {
                        // A failed overnight-option reset is only logged and does not affect
                        // success.
                        log.Error(
                            $"Error removing overnight option for training id {TrainingActionContext.ItemId} and user id {recipient.UserId}");
                    }

                    // success needs a non-empty registrar id. If an executing user was resolved,
                    // the LogAction id stored in actionId must also be non-empty. With no
                    // executing user, logging is skipped and success stays true.
                    success = actionId != Guid.Empty;
                    if (success)
                    {
                        if (executingUser != null)
                        {
                            actionId = executingUser.LogAction(EnumAction.ItemuserBooking, $"Booking request for item '{TrainingActionContext.ItemId}' by the user {recipient.UserId} is canceled ", EnumActionStatus.InQueue, TrainingActionContext.ItemId, null, recipient.UserId);
                        }

                        success = executingUser == null || actionId != Guid.Empty;
                    }

                    if (!success)
                    {
                        return Result.Fail<ItemBookingActionResult>("Can not register training action for {0}", TrainingActionContext.TrainingData.Title);
                    }

                    // At this point success is true, so the &= takes the unregistration result
                    // directly.
                    success &= BookingRegistrar.UnregisterDirectAssignment(recipient.UserId, TrainingActionContext.ItemId);
                    if (!success)
                    {
                        return Result.Fail<ItemBookingActionResult>("Can not unregister direct assignment for training {0}", TrainingActionContext.TrainingData.Title);
                    }

                    if (!TrainingActionContext.SkipNotification)
                    {
                        userCancelMail.SendEmail(recipient, null, recipient.UserId);

                        adminCancelMail.SendEmail(recipient, null, recipient.UserId);

                        // The calendar cancellation needs a start date. Its organizer address
                        // comes from the OU lookup for the mandator id and the organizer id, given
                        // the mandator's default ICS organizer address and friendly name.
                        if (TrainingActionContext.TrainingData.StartDate.HasValue)
                        {
                            var icsMessageContent = AppointmentMailsICS.BuildICSItemFromTraining(TrainingActionContext.ItemId,
                                TrainingActionContext.TrainingData.StartDate.Value, TrainingActionContext.TrainingData.EndDate,
                                TrainingActionContext.TrainingData.Title,
                                TrainingActionContext.TrainingData.TitleForLearners, TrainingActionContext.TrainingData.Location,
                                TrainingActionContext.TrainingData.Description, TrainingActionContext.TrainingData.ExternalLink,
                                TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid, AppointmentMailsICS.Method.CANCEL,
                                recipient.Email,
                                BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(
                                    sendingMandator.Id, TrainingActionContext.TrainingData.OrganizerId,
                                    sendingMandator.MailDefaultOrganizerAddressICS,
                                    sendingMandator.MailDefaultOrganizerICSFriendlyName).OUMailAddress.Address, null);

                            calendarCancelMail.SendEmail(recipient, null, recipient.UserId, $"text/calendar; method={AppointmentMailsICS.Method.CANCEL}", icsMessageContent);
                        }
                    }

                    // Reached only after every step above succeeded, which commits all database
                    // changes.
                    scope.Complete();
                }
                catch (Exception ex)
                {
                    log.Error("Unhandled exception occurred when user attempted booking cancellation", ex);
                    try
                    {
                        // Takes the participants fetched from the meeting, minus those in the
                        // confirmed-removed list (matched by UPN and Azure id), and passes them to
                        // AddMeetingParticipants on a task that is not awaited.
                        attendeesToAdd = removedAttendeesDetails.Values.Except(confirmedRemovedAttendees,OnlineMeetingComparer.ParticipantUpnAzureIdComparer);
                        Task.Run(async () => await OnlineMeetingManager.AddMeetingParticipants(
                            sendingMandator.VeldabexSettings.Features.MSTeams,
                            TrainingActionContext.TrainingData.ExternalLink,
                            attendeesToAdd));
                    }
                    catch (Exception e)
                    {
                        log.Error("MS Teams meeting update failed while trying to re-book user(s)", e);
                    }

                    return Result.Fail<ItemBookingActionResult>("Unhandled exception when cancelling user in Veldabex.");
                }
            }

            // Runs after the scope has been disposed, so the waiting-list advancement happens
            // outside the transaction that was just committed. It is called with a fixed reason
            // label and the mandator id.
            if (success && TrainingActionContext.TrainingData.IsWaitingListAutomaticallyAdvanced)
            {
                WaitingListAdvancementBooking.ExecuteForNewSeats(
                    TrainingActionContext.ItemId,
                    "user cancel self booking",
                    TrainingActionContext.MandatorId);
            }

            if (!success)
            {
                return Result.Fail<ItemBookingActionResult>("Failed to execute user item booking cancel action.");
            }

            // Title is "Warning" only when the virtual-room cancel reported errors. Example: an
            // error text "E" gives Title "Warning" and Description "E", while no errors give empty
            // strings for both.
            return Result.Ok(new ItemBookingActionResult() { Title = string.IsNullOrEmpty(nondescriptMessage) ? "" : "Warning", Description = nondescriptMessage });

        }
    }
}
