/*
 * Cancels the bookings of the selected participants of a training at an admin's request, recording
 * a CANCEL action for each user and removing their direct assignment. For Microsoft Teams or
 * hybrid trainings the users are first taken out of the online meeting, and only those actually
 * dropped from the attendee list go on to be cancelled. For virtual trainings CancelUserInVitero
 * is called for each user instead. Each user runs in its own transaction, so one failure leaves
 * the others in place and keeps that user on a skipped list. After the loop, waiting-list
 * advancement may fill the freed seats, and meeting users whose cancellation failed are added back
 * to the meeting.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.MsTeams;
using Veldabex.BizObjects.WaitingListAdvancement;
using Veldabex.Core;


namespace Veldabex.BizObjects.TrainingActions.Actions
{
    /// <summary>
    /// Admin explicit cancellation
    /// 
    /// Explicit booking cancellation and recording of cancellation in training record.
    /// Happens when an event has taken place and the user is marked as having not attended.  
    /// Admins  can execute this action.
    /// 
    /// The user to be canceled can be in the following statuses <seealso cref="BOTraining.BookingStatus"/>
    /// 27 Waiting_List
    /// 30 Booked
    /// 50 Invited
    /// 55 Invitation_Acknowledged
    /// 82 WasPresent
    /// </summary>
    [Serializable, System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionAdminCancelBooking : TrainingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionAdminCancelBooking));
        /// <summary>
        /// Supplies the admin, user and calendar-cancel mail senders; the short constructor creates
        /// it and the long one injects it.
        /// </summary>
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.CANCEL;

        /// <summary>
        /// Builds its own executing-user helper and mail factory, while the base class supplies the
        /// registrars.
        /// </summary>
        public TrainingActionAdminCancelBooking(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        /// <summary>
        /// Takes every collaborator from the caller, so the registrars, user lookup and mail can
        /// all be replaced.
        /// </summary>
        public TrainingActionAdminCancelBooking(TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser, ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar, IMailSenderFactory<ITrainingActionContext> trainingActionMailManager) : base(trainingActionContext, trainingActionRegistrar, bookingRegistrar)
        {
            TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
        }

        /// <summary>
        /// True only when training data exists, the training itself is not cancelled, and every
        /// selected user is in one of the five cancellable statuses, because the count of matching
        /// users must equal the selection size. With no selected users both counts are zero, so the
        /// check passes.
        /// </summary>
        public override bool CanExecute => TrainingActionContext.TrainingData != null
            && !TrainingActionContext.TrainingData.IsCancelled
            && TrainingActionContext.SelectedUsers.Count(u => u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING
                                                               || u.BookingStatus == BOTraining.BookingStatus.S30_BOOKED
                                                               || u.BookingStatus == BOTraining.BookingStatus.S50_INVITED
                                                               || u.BookingStatus == BOTraining.BookingStatus.S55_INVITATION_ACKNOWLEDGED
                                                               || u.BookingStatus == BOTraining.BookingStatus.S82_WAS_PRESENT) == TrainingActionContext.SelectedUsers.Count;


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

            // The organiser ID is needed later to look up the sender address of the calendar
            // cancellation.
            if (TrainingActionContext.TrainingData.OrganizerId == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            // The senders stay null when notifications are skipped, and every later use is behind
            // the same SkipNotification check.
            IMailSender adminToolMailSender = null;
            IMailSender userToolMailSender = null;
            IMailSender icsMailSender = null;
            if (!TrainingActionContext.SkipNotification)
            {
                adminToolMailSender = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.CANCEL.Admin", TrainingActionContext);
                userToolMailSender = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.CANCEL", TrainingActionContext);
                icsMailSender = _trainingActionMailManager.GetMailSender("Process.Inhalt.Trainings.UserList.CANCEL.ICS.CANCEL", TrainingActionContext);
            }

            Mandator sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
            // For trainings that are neither Teams nor hybrid these stay empty, so the Teams skip
            // test in the loop never matches.
            Dictionary<int, MeetingParticipantInfo> removedParticipants = new Dictionary<int, MeetingParticipantInfo>();
            List<MeetingParticipantInfo> updatedAttendees = new List<MeetingParticipantInfo>();
            HashSet<int> cancelledUsers = new HashSet<int>();
            if (TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid)
            {
                var ms = new MsTeamsTrainingValidator();
                var removeResult = ms.TryRemovingAttendees(sendingMandator.VeldabexSettings.Features.MSTeams, TrainingActionContext.TrainingData.ExternalLink,
                    TrainingActionContext.SelectedUsers.Select(u => u.UserId), out updatedAttendees);

                // A failure to change the online meeting aborts the whole action before any
                // booking is touched.
                if (!removeResult.Success)
                {
                    log.Error(removeResult.Error ?? "Unknown error when trying to remove recipients from online meeting.");
                    return Result.Fail<ItemBookingActionResult>(ExecutingUserResourceLookup("AdminTool.Inhalt.Trainings.UserList.Message.MsTeamsUpdateError"));
                }
                removedParticipants = removeResult.Value ?? new Dictionary<int, MeetingParticipantInfo>();
                // A removed participant counts as cancelled only if it no longer appears in the
                // updated attendee list, compared by UPN or Azure ID. For example, if users 5 and
                // 7 are in the removal result but 7 is still an attendee, only 5 is in this set
                // and 7 is skipped in the loop.
                cancelledUsers = new HashSet<int>(removedParticipants.Where(pair => !updatedAttendees.Contains(pair.Value, OnlineMeetingComparer.ParticipantUpnAzureIdComparer)).Select(pair => pair.Key));

            }

            // Starts with all selected users, and a user is taken off only after its transaction
            // completes, so whatever remains is the set that could not be cancelled.
            List<MailRecipient> skippedRecipients = new List<MailRecipient>(TrainingActionContext.SelectedUsers);
            string userNotRemovedErrorMessage = string.Empty;

            string mandatorName = sendingMandator.Name;
            foreach (MailRecipient u in TrainingActionContext.SelectedUsers)
            {
                // The executing-user lookup takes the login qualified with the mandator name. It
                // may return null, which the logging step below tolerates.
                string userLogin = $@"{mandatorName}\{u.Logon}";
                AppUser user = TrainingActionExecutingUser.ExecutingUser(userLogin);
                if (TrainingActionContext.TrainingData.IsVirtual)
                {
                    // A Vitero error is collected as a warning but does not stop the booking
                    // cancellation for this user.
                    var errorResult = CancelUserInVitero(user, sendingMandator);
                    if (errorResult.Failure) userNotRemovedErrorMessage += errorResult.Error;
                }
                else if ((TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid) && (removedParticipants.ContainsKey(u.UserId) && !cancelledUsers.Contains(u.UserId)))
                {
                    continue;
                }

                try
                {
                    // Every continue inside this block leaves the scope without Complete, so work
                    // already done for this user is rolled back and the user stays skipped.
                    using (var scope = new TransactionScope())
                    {
                        if (Registrar.RegisterAction(u.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.CANCEL, TrainingActionContext.ItemId, false, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, null, null, null) == Guid.Empty)
                        {
                            log.ErrorFormat("Could not register training action for {0} and user {1}", TrainingActionContext.TrainingData.Title, u.UserId);
                            continue;
                        }

                        Guid actionId = Guid.Empty;
                        if (user != null)
                        {
                            // Logged only when the user could be resolved; without a user this
                            // step is left out rather than treated as a failure.
                            actionId = user.LogAction(EnumAction.ITEMBOOKING_UPDATE_USERBOOKING_STATUS, string.Format("Booking request for item '{0}' by the user {1} is canceled ", TrainingActionContext.ItemId, u.UserId), 0, TrainingActionContext.ItemId, null, u.UserId);
                        }
                        if (user != null && actionId == Guid.Empty)
                        {
                            log.ErrorFormat("Could not log training cancellation action for {0} and user {1}", TrainingActionContext.TrainingData.Title, user.UserId);
                            continue;
                        }

                        if (!BookingRegistrar.UnregisterDirectAssignment(u.UserId, TrainingActionContext.ItemId))
                        {
                            log.ErrorFormat("Could not unregister direct assignment for training {0} and user {1}", TrainingActionContext.TrainingData.Title, u.UserId);
                            continue;
                        }

                        if (!TrainingActionContext.SkipNotification)
                        {
                            adminToolMailSender.SendEmail(u, null, u.UserId, null, null, null);
                            userToolMailSender.SendEmail(u, null, u.UserId, null, null, null);
                            if (TrainingActionContext.TrainingData.StartDate.HasValue)
                            {
                                // The ICS cancellation needs the start date, so trainings without
                                // one get no calendar mail. The organiser address comes from the
                                // organiser's organisation unit lookup, which is given the
                                // mandator's default ICS organiser address and name.
                                string icsContent = AppointmentMailsICS.BuildICSItemFromTraining(TrainingActionContext.ItemId, TrainingActionContext.TrainingData.StartDate.Value, TrainingActionContext.TrainingData.EndDate, TrainingActionContext.TrainingData.Title, TrainingActionContext.TrainingData.TitleForLearners, TrainingActionContext.TrainingData.Location, TrainingActionContext.TrainingData.Description, TrainingActionContext.TrainingData.ExternalLink, TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid, AppointmentMailsICS.Method.CANCEL, u.Email, BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(sendingMandator.Id, TrainingActionContext.TrainingData.OrganizerId, sendingMandator.MailDefaultOrganizerAddressICS, sendingMandator.MailDefaultOrganizerICSFriendlyName, null, null, false, false).OUMailAddress.Address, null, null, false);
                                // Sent as text/calendar with method CANCEL, the iCalendar form
                                // that withdraws an existing appointment.
                                icsMailSender.SendEmail(u, null, u.UserId, string.Format("text/calendar; method={0}", AppointmentMailsICS.Method.CANCEL), icsContent, null);
                            }
                        }

                        // Reached only after every step has succeeded; removing the user here and
                        // completing the scope marks the user as cancelled.
                        skippedRecipients.Remove(u);
                        scope.Complete();
                    }
                }
                catch (Exception e)
                {
                    // An exception rolls back this user's transaction and leaves the user skipped,
                    // and the loop goes on with the next user.
                    log.Error("Unhandled registrar exception occurred when admin attempted training cancellation", e);
                }
            }

            // Runs once after all users, whether or not any were cancelled; an exception here is
            // only logged and does not change the result.
            if (TrainingActionContext.TrainingData.IsWaitingListAutomaticallyAdvanced)
            {
                try
                {
                    WaitingListAdvancementBooking.ExecuteForNewSeats(TrainingActionContext.ItemId, "user booking cancel by admin", TrainingActionContext.MandatorId);
                }
                catch (Exception e)
                {
                    log.Error($"Exception occurred when trying to trigger waiting list advancement for training '{TrainingActionContext.ItemId}'", e);
                }
            }

            // A collected Vitero error returns a warning as success and ends the method before
            // skipped users are reported or re-added to a meeting.
            if (!string.IsNullOrEmpty(userNotRemovedErrorMessage))
            {
                return Result.Ok<ItemBookingActionResult>(new ItemBookingActionResult()
                {
                    Title = ExecutingUserResourceLookup("AdminPage.WarningBoxCaption"),
                    Description = userNotRemovedErrorMessage
                });
            }

            if (skippedRecipients.Any())
            {
                if (TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid)
                {
                    // Picks users who were taken out of the online meeting but whose booking
                    // cancellation then failed, so their meeting place can be restored.
                    var unregisteredUsers = removedParticipants.Where(pair => cancelledUsers.Contains(pair.Key) && skippedRecipients.Exists(r => r.UserId == pair.Key)).Select(pair => pair.Value);
                    // This runs in its own task to not block response to UI but it is isolated from the cancellation of the other users.
                    try
                    {
                        // The task is not awaited, so Execute returns without waiting for the
                        // meeting update.
                        Task.Run(async () => await OnlineMeetingManager.AddMeetingParticipants(sendingMandator.VeldabexSettings.Features.MSTeams,
                            TrainingActionContext.TrainingData.ExternalLink, unregisteredUsers)); // Discard the task
                    }
                    catch (Exception e)
                    {
                        log.Error("MS Teams meeting update failed while trying to re-book user(s)", e);
                    }
                }

                var skippedNames = string.Join("<br>", skippedRecipients.Select(r => r.GetFullName()));

                // If all selected users were skipped the result is a failure. If only some were,
                // it is success with the same message; for example, 3 selected and 1 skipped gives
                // Ok listing that one name.
                return skippedRecipients.Count == TrainingActionContext.SelectedUsers.Count
                    ? Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult
                    {
                        Description = ExecutingUserFormattedResourceLookup("AdminTool.Inhalt.Trainings.UserList.Message.ParticipantsCouldNotBeCancelled", new object[] { skippedNames })
                    })
                    : Result.Ok(new ItemBookingActionResult
                    {
                        Description = ExecutingUserFormattedResourceLookup("AdminTool.Inhalt.Trainings.UserList.Message.ParticipantsCouldNotBeCancelled", new object[] { skippedNames })
                    }, "The following participants were skipped while booking: " + skippedNames);
            }

            // Reached when no user was skipped, including an empty selection.
            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
