/*
 * Books one selected user onto a training on that user's own behalf. CanExecute gates the action
 * on mandator settings, the training's state and a lookup of the selected users, and Execute
 * checks it again before doing anything. Teams and online-hybrid trainings first add the user as a
 * meeting attendee, and virtual ones first make a classroom booking through BookUserInVitero, both
 * before the transaction. The BOOK registration, the overnight option and the mails then run in a
 * TransactionScope. A failure there starts a background removal of the added Teams attendees.
 */
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.MsTeams;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.Core;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [System.Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionUserSelfBooking : TrainingActionBase
    {
        private readonly global::Veldabex.BizObjects.Mail.IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            typeof(TrainingActionUserSelfBooking));
        /// <summary>
        /// Created empty for each instance and passed to BookUserInVitero, then handed to
        /// RegisterAction, so both steps work on the same dictionary.
        /// </summary>
        private Dictionary<int, string> _virtualClassroomSessionCodes;

        /// <summary>
        /// Builds its own executing user and mail factory; the other constructor takes these and
        /// the registrars as arguments.
        /// </summary>
        public TrainingActionUserSelfBooking(TrainingActionContext trainingActionContext)
            : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
            _virtualClassroomSessionCodes = new Dictionary<int, string>();
        }

        public TrainingActionUserSelfBooking(
            TrainingActionContext trainingActionContext,
            IActionExecutingUser trainingActionExecutingUser,
            ITrainingActionRegistrar trainingActionRegistrar,
            IItemBookingActionRegistrar bookingRegistrar,
            IMailSenderFactory<ITrainingActionContext> trainingActionMailManager
            )
            : base(trainingActionContext, trainingActionRegistrar, bookingRegistrar)
        {
            this.TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
            _virtualClassroomSessionCodes = new Dictionary<int, string>();
        }

        public override bool CanExecute
        {
            get
            {
                var canExecute = true;

                // Requires learner interaction to be enabled for the mandator, training data to be
                // present, the training to be neither closed nor cancelled, and a start date later
                // than now. The TrainingData null check comes first, so && stops before its
                // properties are read.
                canExecute &= !TrainingActionExecutingUser.ActionMandator(this.TrainingActionContext.MandatorId).DisableTrainingsLearnerInteraction && this.TrainingActionContext.TrainingData != null && !this.TrainingActionContext.TrainingData.IsClosed && !this.TrainingActionContext.TrainingData.IsCancelled && this.TrainingActionContext.TrainingData.StartDate != null && this.TrainingActionContext.TrainingData.StartDate > DateTime.Now;

                // TTW-5170 - Unable to perform mass-registration for training
                canExecute &= this.TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S20_BOOKABLE).Count() == 1;

                // COM-1168 verify each user current booking status, close training if any one of the users is already booked/waiting/bookable
                if (canExecute)
                {
                    // The line above needs exactly one selected user with status S20_BOOKABLE, so
                    // two bookable users give a count of 2 and fail it. This lookup runs only if
                    // everything so far passed.
                    var attendingUsers = BOTraining.GetUsersForTrainingForValidation(this.TrainingActionContext.ItemId, this.TrainingActionContext.SelectedUsers.Select(u => u.UserId).ToList(), TrainingActionExecutingUser.ActionMandator(this.TrainingActionContext.MandatorId).TrainingsMultiMandator);

                    // The lookup must succeed, and each selected user must come back with a
                    // booking organisation unit: one selected user needs exactly one returned user
                    // whose BookingOrganisationUnitId is set.
                    canExecute &= attendingUsers.Success && attendingUsers.Value.Where(u => u.BookingOrganisationUnitId != null).Count() == this.TrainingActionContext.SelectedUsers.Count();
                }

                return canExecute;
            }
        }

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.USER_SELF_BOOKING;

        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>(
                    "Action is not available currently.");
            }
            if (TrainingActionContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>(
                    "Training ID in context is empty.");
            }
            // CanExecute counted only bookable users, while this requires exactly one selected
            // user of any status; ids 5 and 7 produce "...found 2 users: with Ids (5, 7)".
            if (TrainingActionContext.SelectedUsers == null ||
                TrainingActionContext.SelectedUsers.Count != 1)
            {
                var users = TrainingActionContext.SelectedUsers ??
                    new List<MailRecipient>();
                return Result.Fail<ItemBookingActionResult>(
                    string.Format("Expected only a single user for this action, but instead found {0} users: " +
                    "with Ids ({1})",
                        users.Count, string.Join(", ", users.Select(u => u.UserId))));
            }

            var user = TrainingActionContext.SelectedUsers.Single();
            var bookingSender = _trainingActionMailManager.GetMailSender(
                "Learner.Trainings.Main.Command.BOOK",
                TrainingActionContext);
            var userSender = _trainingActionMailManager.GetMailSender(
                "Learner.Trainings.Main.User.Command.BOOK",
                TrainingActionContext);
            var userIcsSender = _trainingActionMailManager.GetMailSender(
                "Process.Inhalt.Trainings.UserList.BOOK.ICS.PUBLISH",
                TrainingActionContext
            );

            var sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
            // Both start empty, so for trainings not on Teams the clean-up below finds nothing to
            // remove.
            var attendees = new Dictionary<int, MeetingParticipantInfo>();
            var attendeesToAdd = new List<MeetingParticipantInfo>();

            // Hybrid trainings go through Teams only when the chosen participation is Online.
            if (TrainingActionContext.TrainingData.IsMsTeams || (TrainingActionContext.TrainingData.IsHybrid && TrainingActionContext.HybridParticipation == BOTraining.HybridParticipation.Online))
            {
                var meetingValidator = new MsTeamsTrainingValidator();
                // Returns attendees keyed by user id and fills attendeesToAdd through the out
                // parameter; both confirm the user below and drive the undo on failure.
                var addAttendeesResult = meetingValidator.TryAddingAttendees(
                    sendingMandator.VeldabexSettings.Features.MSTeams,
                    TrainingActionContext.TrainingData.ExternalLink, // join-link is expected to be set already
                    new[] { user.UserId },
                    out attendeesToAdd);

                if (!addAttendeesResult.Success)
                {
                    log.Error(addAttendeesResult.Error ?? "Unknown error when trying to add recipient as attendee.");
                    return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult
                    { Description = sendingMandator.ResourceString(user.LanguageId, "LearnerDesktop.BookTraining.TechnicalError") });
                }

                attendees = addAttendeesResult.Value ?? new Dictionary<int, MeetingParticipantInfo>();
                // The user counts as added only if the returned dictionary holds their id and that
                // participant also appears in attendeesToAdd when compared by UPN and Azure id.
                if (!attendees.ContainsKey(user.UserId) || !attendeesToAdd.Contains(attendees[user.UserId], OnlineMeetingComparer.ParticipantUpnAzureIdComparer)) // further validate that user attendee was added correctly
                {
                    return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult
                    { Description = sendingMandator.ResourceString(user.LanguageId, "LearnerDesktop.Training.MsTeams.Error.RequiredUserValueEmpty") });
                }
            }
            else if (TrainingActionContext.TrainingData.IsVirtual)
            {
                var bookInVirtualClassroomResult = BookUserInVitero(user.UserId, sendingMandator, _virtualClassroomSessionCodes);
                // A failed classroom booking is returned as is, before anything is registered.
                if (bookInVirtualClassroomResult.Failure) return bookInVirtualClassroomResult;
            }

            // If an exception skips Complete, disposing the scope rolls back the work enlisted in
            // it; the Teams and classroom steps above ran outside it.
            using (var transaction = new TransactionScope())
            {
                try
                {
                    Registrar.RegisterAction(user.UserId,
                         TrainingActionContext.ExecutingUserId,
                         BOTrainingAction.ActionType.BOOK,
                         TrainingActionContext.ItemId,
                         noCreditpoints: false,
                         reason: TrainingActionContext.Reason,
                         expectations: TrainingActionContext.Expectations,
                         virtualClassroomSessionCodes: _virtualClassroomSessionCodes,
                         organisationUnitId: user.BookingOrganisationUnit_id,
                         hybridParticipation: TrainingActionContext.HybridParticipation);

                    // COM-1511 save overnight option for a bookable user when the option is available
                    if (!BOTraining.SaveOvernightOption(TrainingActionContext.ItemId, user.UserId, TrainingActionContext.TrainingData.StartDate, TrainingActionContext.TrainingData.EndDate, TrainingActionContext.OvernightOption))
                    {
                        // A failed overnight-option save is only logged, and the booking goes on.
                        log.Error($"Error saving overnight option for training id {TrainingActionContext.ItemId} and user id {user.UserId}" );
                    }

                    if (!TrainingActionContext.SkipNotification)
                    {
                        bookingSender.SendEmail(user, null, user.UserId);
                        userSender.SendEmail(user, null, user.UserId);

                        // Only virtual trainings get a session link; the ICS gets null otherwise.
                        var sessionLink = TrainingActionContext.TrainingData.IsVirtual
                        ? ViteroHelper.GetVirtualSessionLink(sendingMandator, AppUser.Get(TrainingActionContext.ExecutingUserId), user.UserId, TrainingActionContext.ItemId)
                        : null;

                        // StartDate.Value is non-null here because CanExecute required a start
                        // date; the organizer address comes from the training's organisation unit,
                        // with the mandator's ICS defaults passed along.
                        var icsAttachment = AppointmentMailsICS.BuildICSItemFromTraining(
                            TrainingActionContext.ItemId,
                            TrainingActionContext.TrainingData.StartDate.Value,
                            TrainingActionContext.TrainingData.EndDate,
                            TrainingActionContext.TrainingData.Title,
                            TrainingActionContext.TrainingData.TitleForLearners,
                            TrainingActionContext.TrainingData.Location,
                            TrainingActionContext.TrainingData.Description,
                            TrainingActionContext.TrainingData.ExternalLink,
                            TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid,
                            AppointmentMailsICS.Method.PUBLISH,
                            user.Email,
                            BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(sendingMandator.Id, TrainingActionContext.TrainingData.OrganizerId, sendingMandator.MailDefaultOrganizerAddressICS, sendingMandator.MailDefaultOrganizerICSFriendlyName).OUMailAddress.Address,
                            sessionLink,
                            sendingMandator.TrainingNotificationsEmailICSReminderHoursBeforeStart
                        );

                        // Sent as an alternate view whose MIME type names the PUBLISH method used
                        // to build the ICS.
                        userIcsSender.SendEmail(
                            user,
                            null,
                            user.UserId,
                            alternateViewMIME: string.Format(
                                "text/calendar; method={0}",
                                AppointmentMailsICS.Method.PUBLISH
                            ),
                            alternateViewContents: icsAttachment
                        );
                    }
                    // Reached only after the registration and every mail succeeded.
                    transaction.Complete();
                }
                catch (Exception ex)
                {
                    log.Error("Unhandled exception occurred when user attempted booking", ex);

                    // clean-up: undo attendees addition
                    try
                    {
                        // Intersect is deferred, so the comparison doesn't run inside this try.
                        var attendeesToRemove = attendees.Values.Intersect(attendeesToAdd, OnlineMeetingComparer.ParticipantUpnAzureIdComparer);
                        // The task is discarded: its result and any exception it raises go
                        // unobserved, and the failure below is returned without waiting for the
                        // removal.
                        _ = Task.Run(async () => {
                            return await OnlineMeetingManager.RemoveMeetingParticipants(
                                sendingMandator.VeldabexSettings.Features.MSTeams,
                                TrainingActionContext.TrainingData.ExternalLink,
                                attendeesToRemove);
                        });
                    }
                    catch (Exception ignored)
                    {
                        log.Error("MS Teams meeting update failed while trying to re-book user(s)", ignored);
                    }

                    // The caller gets a generic failure; the exception itself is only logged.
                    return Result.Fail<ItemBookingActionResult>("Unhandled exception");
                }
            }
            return Result.Ok<ItemBookingActionResult>(new ItemBookingActionResult());
        }
    }
}
