using System;
using System.Linq;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.Core;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    /// <summary>
    /// Admin mark user as present
    /// 
    /// Explicit action to mark user(s) as present in a user list on the admin page 
    /// for an event and a training record of it.
    /// If the user was automatically canceled or canceled explicitly, 
    /// the system tries to cancel the cancellation by rebooking.
    /// 
    /// This situation can occur when a user has been automatically canceled due to an 
    /// agreed upon external time period, but the user has reconciled with the responsible 
    /// party in the mean time.
    /// 
    /// The action applies to users in any of these the following statuses <seealso cref="BOTraining.BookingStatus"/>
    /// 27 WaitingList
    /// 30 Booked
    /// 50 Invited
    /// 55 InvitationAcknowledged
    /// 
    /// </summary>
    [Serializable, System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionAdminWasPresent : TrainingActionBase
    {
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        public TrainingActionAdminWasPresent(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.WAS_PRESENT;

        public override bool CanExecute
        {
            get
            {
                var canExecute = true;

                // This relies on BookingStatus ordering: any user at S82_WAS_PRESENT or above
                // blocks a non-micro training.
                canExecute &= TrainingActionContext.TrainingData.IsMicroTraining || !TrainingActionContext.SelectedUsers.Any(u => u.BookingStatus >= BOTraining.BookingStatus.S82_WAS_PRESENT);

                // The lookup runs only for non-micro trainings that passed the status check, and
                // it needs TrainingId to have a value. Every selected user must have a booking
                // organisation unit. Example: 4 selected with 3 units found fails.
                if (canExecute && !TrainingActionContext.TrainingData.IsMicroTraining)
                {
                    //Check if BookingOrganisationUnit table has a row for the given user.
                    var usersResult = BOTraining.GetUsersForTrainingForValidation(TrainingActionContext.TrainingId.Value, TrainingActionContext.SelectedUsers.Select(u => u.UserId).ToList(), TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId).TrainingsMultiMandator);
                    canExecute &= usersResult.Success && usersResult.Value.Where(u => u.BookingOrganisationUnitId != null).Count() == TrainingActionContext.SelectedUsers.Count;
                }
                return canExecute;
            }
        }

        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
            }

            if (TrainingActionContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>("Training ID in context is empty.");
            }

            IMailSender adminToolMailSender = null;
            if (!TrainingActionContext.SkipNotification)
            {
                adminToolMailSender = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.WAS_PRESENT.Admin", TrainingActionContext);
            }

            Mandator sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);

            foreach (MailRecipient u in TrainingActionContext.SelectedUsers)
            {
                var organisationUnitId = u.BookingOrganisationUnit_id;
                // The recipient's booking organisation unit and the context's hybrid participation
                // are recorded with the presence.
                Registrar.RegisterAction(u.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.WAS_PRESENT, TrainingActionContext.ItemId, TrainingActionContext.NoCreditpoints, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, organisationUnitId, TrainingActionContext.HybridParticipation, null);

            }
            // Only one mail is sent, to the executing admin, after all users are registered. Users
            // receive no notification from this action.
            if (!TrainingActionContext.SkipNotification)
            {
                //Send Mail to Admin
                TrainingActionAttachmentGenerator attachmentGenerator = null;
                // The participant list is attached only when both the training id and the
                // attachment file id are present. Otherwise the mail goes without an attachment.
                if (TrainingActionContext.TrainingId.HasValue && TrainingActionContext.AttachmentFileIDParticipantsList.HasValue)
                {
                    attachmentGenerator = new TrainingActionAttachmentGenerator(TrainingActionContext.ExecutingUserId, TrainingActionContext.TrainingId.Value, null, null, TrainingActionContext.AttachmentFileIDParticipantsList.Value, null, null);
                }

                AppUser executingUser = AppUser.Get(TrainingActionContext.ExecutingUserId, false);
                // The recipient carries only the executing user's language. No user id or address
                // is set here.
                adminToolMailSender.SendEmail(new MailRecipient() { LanguageId = executingUser.LanguageId }, null, null, null, null, attachmentGenerator);
            }

            return Result.Ok(new ItemBookingActionResult());

        }
    }
}
