/*
 * Resets a cancelled training booking. CanExecute requires exactly one selected user with
 * cancelled status. Execute registers a RESET training action for each selected user inside one
 * transaction and reports failure if any registration returns an empty id.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingActionUserResetCancelStatus : TrainingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionUserResetCancelStatus));

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.USER_RESET_CANCEL_STATUS;

        public TrainingActionUserResetCancelStatus(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
        }

        public override bool CanExecute
        {
            get
            {
                // Only cancelled users are counted, so selected users in other statuses do not
                // prevent the action.
                var count = TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S60_CANCELLED)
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

            bool success = true;
            using (TransactionScope scope = new TransactionScope())
            {
                // The loop covers every selected user, not only the cancelled one, so each gets a
                // RESET action. Because success is combined with &=, all users are attempted, and
                // one empty Guid leaves the scope uncompleted so every write is rolled back.
                foreach (MailRecipient recipient in TrainingActionContext.SelectedUsers)
                {
                    success &= (Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                        BOTrainingAction.ActionType.RESET, TrainingActionContext.ItemId,
                        noCreditpoints: false, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, null, null, null) != Guid.Empty);
                }
                if (success)
                {
                    scope.Complete();
                }
            }

            if (!success)
            {
                return Result.Fail<ItemBookingActionResult>("Failed to execute user training reset cancel status action.");
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
