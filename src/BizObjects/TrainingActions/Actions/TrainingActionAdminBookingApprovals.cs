/*
 * Approves a learner's pending training booking as an administrator, either as a confirmed booking
 * or onto the waiting list, depending on the free-seat count given to the constructor. Execute
 * first checks availability and the context. For a confirmed Teams or online-hybrid booking, it
 * then adds the learner to the online meeting and verifies the returned participant. Next it
 * writes the approved request, the booking status and the training action in one transaction,
 * sending the mails from inside it. If that fails after meeting attendees were added, their
 * removal is started in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using log4net;
using Microsoft.Graph;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.ItemBooking.Actions;
using Veldabex.BizObjects.MsTeams;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingActionAdminBookingApprovals : ItemBookingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionAdminBookingApprovals));
        private readonly IActionExecutingUser _executingUser;
        private readonly ITrainingActionRegistrar _trainingActionRegistrar;
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        /// <summary>
        /// Seat count that selects the booking path. Any value above zero chooses the BOOK
        /// templates and action type. Zero, a negative value or null chooses WAIT, because a lifted
        /// comparison with null is false. Example: 3 gives BOOK, null gives WAIT.
        /// </summary>
        private readonly int? _freeSeats;

        public TrainingActionAdminBookingApprovals(IItemBookingContext trainingBookingContext, IItemBookingActionRegistrar registrar,
            ITrainingActionRegistrar trainingActionRegistrar, IActionExecutingUser executingUser,
            IMailSenderFactory<ITrainingActionContext> trainingActionMailManager, int? freeSeats) : base(trainingBookingContext, registrar)
        {
            _executingUser = executingUser;
            _trainingActionRegistrar = trainingActionRegistrar;
            _trainingActionMailManager = trainingActionMailManager;
            _freeSeats = freeSeats;
        }

        public ITrainingActionRegistrar TrainingActionRegistrar => _trainingActionRegistrar;
        /// <summary>
        /// Typed view of the base booking context, and every check and step below goes through it.
        /// Constructing the action with any other context type makes CanExecute and Execute throw
        /// InvalidCastException.
        /// </summary>
        public TrainingItemBookingContext TrainingItemBookingContext
        {
            get
            {
                if (BookingContext is TrainingItemBookingContext context)
                {
                    return context;
                }
                throw new InvalidCastException("Action created with wrong subclass of booking context");
            }
        }

        /// <summary>
        /// True only when all three hold: the training exists and is neither closed nor cancelled,
        /// the executing user has the change-status function, and the state is neither None nor
        /// Removed. The single &amp; operators evaluate all three groups instead of stopping at the
        /// first false one.
        /// </summary>
        public override bool CanExecute => (TrainingItemBookingContext.TrainingData != null && !TrainingItemBookingContext.TrainingData.IsClosed && !TrainingItemBookingContext.TrainingData.IsCancelled) &
                                            (_executingUser != null && _executingUser.UserHasFunction(TrainingItemBookingContext.ExecutingUserLogon, Function.FcnTrainingChangeStatus)) &
                                            (TrainingItemBookingContext.State != BookingState.None && TrainingItemBookingContext.State != BookingState.Removed);
        public override BOUserItemBookings.ActionType ActionType => BOUserItemBookings.ActionType.APPROVE;

        /// <summary>
        /// The admin template, the learner template and the action type all switch on the same
        /// _freeSeats test, so they always agree on BOOK versus WAIT.
        /// </summary>
        private string AdminMailTemplateName => _freeSeats > 0 ? "Learner.Trainings.Main.Command.BOOK" : "Learner.Trainings.Main.Command.WAIT";

        private string UserMailTemplateName => _freeSeats > 0 ? "Learner.Trainings.Main.User.Command.APPROVAL.LearnerNotification" : "Learner.EduCatalog.Main.Admin.Command.WAITLIST";
        private BOTrainingAction.ActionType TrainingActionType => _freeSeats > 0 ? BOTrainingAction.ActionType.BOOK : BOTrainingAction.ActionType.WAIT;

        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
            }
            if (TrainingItemBookingContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>("Training ID in context was empty.");
            }
            if (!TrainingItemBookingContext.TrainingData.OrganizerId.HasValue)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            // Senders and mandator are resolved before anything is written, so an exception here
            // leaves Execute with nothing changed.
            var adminConfirmationSender = _trainingActionMailManager.GetMailSender(AdminMailTemplateName, TrainingItemBookingContext);
            var confirmationMailSender = _trainingActionMailManager.GetMailSender(UserMailTemplateName, TrainingItemBookingContext);
            Mandator sendingMandator = _executingUser.ActionMandator(TrainingItemBookingContext.MandatorId);

            MailRecipient recipient = TrainingItemBookingContext.MailRecipient;

            bool success = false;
            int executingUserId = _executingUser.UserId(BookingContext.ExecutingUserLogon);

            Result<ItemBookingActionResult> failResult = Result.Fail<ItemBookingActionResult>("Can not approve request for training {0} and user {1}",
                    TrainingItemBookingContext.TrainingData.Title, TrainingItemBookingContext.UserId);

            // These start empty so that the rollback check after the transaction finds nothing to
            // remove when the meeting step was skipped.
            Dictionary<int, MeetingParticipantInfo> onlineMeetingAttendees = new Dictionary<int, MeetingParticipantInfo>();
            List<MeetingParticipantInfo> currentOnlineAttendees = new List<MeetingParticipantInfo>();

            // Only a confirmed booking touches the meeting, and only for a Teams training or a
            // hybrid one with online participation. Waiting-list approvals, in-person
            // participation and a null recipient skip this step.
            if (TrainingActionType == BOTrainingAction.ActionType.BOOK &&
                (TrainingItemBookingContext.TrainingData.IsMsTeams ||
                 (TrainingItemBookingContext.TrainingData.IsHybrid && TrainingItemBookingContext.HybridParticipation == BOTraining.HybridParticipation.Online)))
            {
                if (recipient != null)
                {
                    var meetingValidator = new MsTeamsTrainingValidator();
                    // The result value maps user ids to participant info, while the out list
                    // receives the attendees the validator reports.
                    var meetingResult = meetingValidator.TryAddingAttendees(sendingMandator.VeldabexSettings.Features.MSTeams, TrainingItemBookingContext.TrainingData.ExternalLink
                        , new []{ TrainingItemBookingContext.UserId }, out currentOnlineAttendees);
                    if (!meetingResult.Success)
                    {
                        log.Error(meetingResult.Error ?? "Unknown error when trying to add recipient as attendee.");
                        return failResult;
                    }

                    onlineMeetingAttendees = meetingResult.Value ?? new Dictionary<int, MeetingParticipantInfo>();
                    // ContainsKey is checked first so the indexer cannot throw. The learner must
                    // be both mapped and present in the attendee list under
                    // ParticipantUpnAzureIdComparer.
                    if (!onlineMeetingAttendees.ContainsKey(recipient.UserId) ||
                        !currentOnlineAttendees.Contains(onlineMeetingAttendees[recipient.UserId], OnlineMeetingComparer.ParticipantUpnAzureIdComparer))
                    {
                        // Returns a successful result with a null value and a message, so nothing
                        // is registered and no attendee removal runs on this path.
                        return Result.Ok((ItemBookingActionResult)null, "Invalid Azure user");
                    }
                }
            }

            try
            {
                using (TransactionScope scope = new TransactionScope())
                {
                    success = Registrar.RegisterUserItemRequest(TrainingItemBookingContext, BookingState.Approved, executingUserId);
                    // Both registrations run even if the first returns false. The training action
                    // is registered only when both succeeded, and an empty Guid from
                    // RegisterAction counts as failure.
                    success &= Registrar.RegisterUserItemBookingStatus(TrainingItemBookingContext, BookingState.Approved, executingUserId);
                    if (success)
                    {
                        success = TrainingActionRegistrar.RegisterAction(TrainingItemBookingContext.UserId, TrainingItemBookingContext.ExecutingUserId,
                            TrainingActionType, TrainingItemBookingContext.ItemId,
                            noCreditpoints: false, TrainingItemBookingContext.Reason, TrainingItemBookingContext.Expectations, null,
                            TrainingItemBookingContext.OrganisationUnitId, null, null) != Guid.Empty;
                    }

                    if (success)
                    {
                        if (recipient != null)
                        {
                            // Mails are sent before Complete. An exception while sending is caught
                            // below and also rolls back the approval writes.
                            SendNotifications(adminConfirmationSender, confirmationMailSender, sendingMandator, recipient);
                        }
                        scope.Complete();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Unhandled exception during training booking approval registration", e);
                success = false;
            }

            // Compensates for the meeting step when the booking was not committed. Participants
            // that are both mapped for the learner and in the attendee list are removed again.
            if (!success && onlineMeetingAttendees.Any())
            {
                try
                {
                    var attendeesToRemove = onlineMeetingAttendees.Values
                        .Intersect(currentOnlineAttendees, OnlineMeetingComparer.ParticipantUpnAzureIdComparer)
                        .ToList();

                    if (attendeesToRemove.Any())
                    {
                        // The removal runs on the thread pool and is not awaited. Execute returns
                        // at once, and the catch below only sees exceptions thrown before the task
                        // starts.
                        _ = System.Threading.Tasks.Task.Run(async () =>
                        {
                            return await OnlineMeetingManager.RemoveMeetingParticipants(sendingMandator.VeldabexSettings.Features.MSTeams,
                                TrainingItemBookingContext.TrainingData.ExternalLink, attendeesToRemove);
                        });
                    }
                }
                catch (Exception meetingUpdateEx)
                {
                    log.Error("MS Teams meeting update failed while trying to re-book user(s)", meetingUpdateEx);
                }
            }

            if (!success)
            {
                return failResult;
            }

            return Result.Ok(new ItemBookingActionResult());
        }

        /// <summary>
        /// Sends the admin and learner mails to the same recipient. For a confirmed booking with a
        /// start date, it also sends a text/calendar PUBLISH invitation. That item carries a
        /// virtual-room link only for virtual trainings and is marked online for Teams or hybrid
        /// trainings.
        /// </summary>
        private void SendNotifications(IMailSender adminConfirmationSender, IMailSender confirmationMailSender, Mandator sendingMandator, MailRecipient recipient)
        {
            adminConfirmationSender.SendEmail(recipient, null, recipient.UserId);
            confirmationMailSender.SendEmail(recipient, null, recipient.UserId);

            if (TrainingActionType == BOTrainingAction.ActionType.BOOK && TrainingItemBookingContext.TrainingData.StartDate.HasValue)
            {
                var virtualRoomLink = TrainingItemBookingContext.TrainingData.IsVirtual ?
                    VirtualClassRoom.ViteroHelper.GetVirtualSessionLink(sendingMandator, AppUser.Get(recipient.Logon), recipient.UserId, TrainingItemBookingContext.ItemId, false) :
                    null;

                var icsContent = AppointmentMailsICS.BuildICSItemFromTraining(TrainingItemBookingContext.ItemId,
                    TrainingItemBookingContext.TrainingData.StartDate.Value, TrainingItemBookingContext.TrainingData.EndDate,
                    TrainingItemBookingContext.TrainingData.Title, TrainingItemBookingContext.TrainingData.TitleForLearners,
                    TrainingItemBookingContext.TrainingData.Location, TrainingItemBookingContext.TrainingData.Description,
                    TrainingItemBookingContext.TrainingData.ExternalLink, TrainingItemBookingContext.TrainingData.IsMsTeams || TrainingItemBookingContext.TrainingData.IsHybrid,
                    AppointmentMailsICS.Method.PUBLISH, recipient.Email, TrainingItemBookingContext.TrainingData.GetOrganizerICSMail(sendingMandator).Address,
                    virtualRoomLink, sendingMandator.TrainingNotificationsEmailICSReminderHoursBeforeStart, false);

                _trainingActionMailManager.GetMailSender("Process.Inhalt.Trainings.UserList.BOOK.ICS.PUBLISH", TrainingItemBookingContext)
                    .SendEmail(recipient, null, recipient.UserId, $"text/calendar; method={AppointmentMailsICS.Method.PUBLISH}", icsContent);
            }
        }
    }
}
