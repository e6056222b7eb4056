/*
 * Resets the cancelled status of the selected users by registering a RESET action for each. It is
 * allowed only while the training is not closed and every selected user is in S60_CANCELLED. All
 * registrations share one transaction that commits only if each one returned a non-empty ID, so
 * the reset applies to all users or to none.
 */
using log4net;
using System;
using System.Transactions;
using System.Linq;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;


namespace Veldabex.BizObjects.TrainingActions.Actions
{
    /// <summary>
    /// Admin reset the status from explicit or implicit action (automatic) cancellation.
    /// This can apply to users with prior auto or manual cancellation statuses.
    /// </summary>
    [Serializable, System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionAdminResetCancelStatus : TrainingActionBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionAdminResetCancelStatus));

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.RESET;

        public TrainingActionAdminResetCancelStatus(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
        }

        /// <summary>
        /// Check that all selected users are in BookingStatus.S60_CANCELLED
        /// </summary>
        public override bool CanExecute => !TrainingActionContext.TrainingData.IsClosed
                                           && TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S60_CANCELLED).Count() == TrainingActionContext.SelectedUsers.Count;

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

            // Starts true, so an empty selection commits nothing and still succeeds.
            bool success = true;
            using (var scope = new TransactionScope())
            {
                foreach (MailRecipient u in TrainingActionContext.SelectedUsers)
                {
                    // The non-short-circuit &= keeps calling RegisterAction for the remaining
                    // users after a failure. For example, with three users where the second
                    // returns Guid.Empty, the third is still registered, success ends false, the
                    // scope is not completed and the work enlisted in it is rolled back.
                    success &= Registrar.RegisterAction(u.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.RESET, TrainingActionContext.ItemId, false, TrainingActionContext.Reason, TrainingActionContext.Expectations, null, null, null, null) != Guid.Empty;
                }
                if (success)
                {
                    scope.Complete();
                }
            }

            // The failure is reported only after the scope has been disposed, that is, after the
            // rollback.
            if (!success)
            {
                return Result.Fail<ItemBookingActionResult>("Failed to execute admin training reset cancel status action.");
            }
            return Result.Ok(new ItemBookingActionResult());

        }
    }
}
