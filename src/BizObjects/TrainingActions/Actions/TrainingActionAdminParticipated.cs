/*
 * Records that the selected users took part in a training by registering a PARTICIPATED action for
 * each user and, unless notifications are skipped, mailing both the admin and the user. It is
 * allowed for micro-trainings, or when every selected user is already in the closed status. Users
 * are handled one after another without a transaction, and once the initial checks pass the result
 * is success.
 */
using log4net;
using System;
using System.Linq;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;


namespace Veldabex.BizObjects.TrainingActions.Actions
{
    /// <summary>
    /// Admin participated
    /// </summary>
    [Serializable, System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionAdminParticipated : TrainingActionBase
    {
        /// <summary>
        /// Source of the admin and participant mail senders, created in the constructor.
        /// </summary>
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        public TrainingActionAdminParticipated(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.PARTICIPATED;

        /// <summary>
        /// Micro-trainings skip the status check. Otherwise no selected user may be outside
        /// S83_CLOSED, which also holds for an empty selection.
        /// </summary>
        public override bool CanExecute =>
            TrainingActionContext.TrainingData.IsMicroTraining
            || !TrainingActionContext.SelectedUsers.Any(u => u.BookingStatus != BOTraining.BookingStatus.S83_CLOSED);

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
            IMailSender userToolMailSender = null;
            if (!TrainingActionContext.SkipNotification)
            {
                adminToolMailSender = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.PARTICIPATED.Admin", TrainingActionContext);
                // Micro-trainings use their own participant mail template.
                userToolMailSender = _trainingActionMailManager.GetMailSender(TrainingActionContext.TrainingData.IsMicroTraining ? "AdminTool.Inhalt.Trainings.UserList.PARTICIPATED.MicroTraining" : "AdminTool.Inhalt.Trainings.UserList.PARTICIPATED", TrainingActionContext);
            }

            Mandator sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);

            foreach (MailRecipient u in TrainingActionContext.SelectedUsers)
            {
                // Stores on the recipient whether the user can score this item, before the mails
                // that receive this recipient are sent.
                u.EducationTime = BOCreditPoints.CanUserScoreItem(TrainingActionContext.ItemId, u.UserId);
                // Credit points follow the context's NoCreditpoints flag, and the education time
                // passed here is the context's value, not the per-user value set above.
                Registrar.RegisterAction(u.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.PARTICIPATED, TrainingActionContext.ItemId, TrainingActionContext.NoCreditpoints, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, null, null, TrainingActionContext.EducationTime);

                if (!TrainingActionContext.SkipNotification)
                {
                    adminToolMailSender.SendEmail(u, null, u.UserId, null, null, null);
                    userToolMailSender.SendEmail(u, null, u.UserId, null, null, null);
                }
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
