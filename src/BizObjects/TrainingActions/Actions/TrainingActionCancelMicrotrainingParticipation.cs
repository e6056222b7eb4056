/*
 * Cancels the recorded participation of selected users in a closed micro-training. CanExecute
 * requires closed micro-training data, the executing user's status-change function, and a
 * participated status on every selected row. For each user, Execute reads the current history
 * status and registers CANCEL followed by RESET through the base Registrar. It then removes that
 * history entry, logs the removal, and mails the user unless notifications are skipped.
 */
using System;
using System.Data;
using System.Linq;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    public class TrainingActionCancelMicrotrainingParticipation : TrainingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionCancelMicrotrainingParticipation));
        /// <summary>
        /// Source of the mail sender; both constructors create a TrainingMailFactory, so only the
        /// registrars can be supplied from outside.
        /// </summary>
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.PARTICIPATED_CANCEL;

        /// <summary>
        /// A null or empty selection passes the status test; otherwise any row whose statusCode is
        /// neither S85_PARTICIPATED_NO_POLLS nor S90_PARTICIPATED blocks the action, so one S68 row
        /// among S90 rows fails.
        /// </summary>
        public override bool CanExecute => this.TrainingActionContext.TrainingData != null
                                           && this.TrainingActionContext.TrainingData.IsClosed
                                           && this.TrainingActionContext.TrainingData.IsMicroTraining
                                           && TrainingActionExecutingUser.UserHasFunction(this.TrainingActionContext.ExecutingUserLogon, Function.FcnTrainingChangeStatus)
                                           && (this.TrainingActionContext.SelectedUsersTable == null
                                               || this.TrainingActionContext.SelectedUsersTable.Rows.Count == 0
                                               || !TrainingActionContext.SelectedUsersTable.AsEnumerable().Any(
                                                   row => row.Field<string>("statusCode") != BOTraining.BookingStatus.S85_PARTICIPATED_NO_POLLS.ToString()
                                                          && row.Field<string>("statusCode") !=
                                                          BOTraining.BookingStatus.S90_PARTICIPATED.ToString()));

        public TrainingActionCancelMicrotrainingParticipation(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        public TrainingActionCancelMicrotrainingParticipation(TrainingActionContext trainingActionContext,
                                                              ITrainingActionRegistrar trainingRegistrar,
                                                              IItemBookingActionRegistrar bookingRegistrar) : base(trainingActionContext,
                                                                                                                   trainingRegistrar,
                                                                                                                   bookingRegistrar)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        public override Result<ItemBookingActionResult> Execute()
        {
            // Returns a failure without registering anything when the preconditions above are not
            // met.
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
            }
            // The sender is fetched once before the loop, even when SkipNotification is set, and
            // reused for every user.
            var mailSender = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.PARTICIPATED.MicroTraining.Cancel", TrainingActionContext);

            foreach (MailRecipient professional in TrainingActionContext.SelectedUsers)
            {
                // Read before CANCEL and RESET are registered, so the entry removed below is the
                // one present before this action; null means there is nothing to remove.
                var historyStatus = BOCorrections.GetUserItemHistoryStatus(TrainingActionContext.ItemId, professional.UserId);

                // CANCEL is registered before RESET for every user, whether or not a history
                // status exists.
                Registrar.RegisterAction(professional.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.CANCEL, TrainingActionContext.ItemId, TrainingActionContext.NoCreditpoints,
                                         TrainingActionContext.Reason, TrainingActionContext.Expectations, TrainingActionContext.VirtualClassroomSessionCodes);
                Registrar.RegisterAction(professional.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.RESET, TrainingActionContext.ItemId, TrainingActionContext.NoCreditpoints,
                                         TrainingActionContext.Reason, TrainingActionContext.Expectations, TrainingActionContext.VirtualClassroomSessionCodes);
                if (historyStatus != null)
                {
                    // The id column identifies the history entry; it is passed to
                    // RemoveUserItemStatus and logged as the second entity key.
                    Guid id = CommonHelper.GetGuid(historyStatus["id"]);

                    if (BOCorrections.RemoveUserItemStatus(id))
                    {
                        // The log text translates the numeric status with the executing user's
                        // resource lookup, which the base class fetches once and caches; a null
                        // status prints '-' and an unreadable one is read as 0.
                        TrainingActionExecutingUser.LogAction(TrainingActionContext.MandatorId,
                                                              TrainingActionContext.ExecutingUserLogon,
                                                              EnumAction.ActRemoveStatus,
                                                              string.Format("Status '{0}' on training '{1}' removed for user '{2}'.",
                                                                             historyStatus.IsNull("status") ? "-" : BOItems.GetStatusMessage(CommonHelper.GetInt(historyStatus["status"], 0), ItemType.Training,
                                                                                                                                  ExecutingUserResourceLookup),
                                                                             TrainingActionContext.TrainingData.Title,
                                                                             BOUser.GetUserName(professional.UserId, professional.MandatorId)),
                                                              entityKeyA: TrainingActionContext.ItemId, entityKeyB: id, executedUserId: professional.UserId);
                    }
                    else
                    {
                        // A failed removal only writes a warning; the loop continues and the mail
                        // is still sent.
                        log.WarnFormat("Unable to remove micro-training status from user.(user_id={0})", professional.UserId);
                    }
                }

                if (!TrainingActionContext.SkipNotification)
                {
                    // The executing user's mandator is set before each mail.
                    TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
                    mailSender.SendEmail(professional, userId: professional.UserId);
                }
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
