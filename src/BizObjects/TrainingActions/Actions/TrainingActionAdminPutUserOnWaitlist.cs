/*
 * Puts the selected users of a training on its waitlist on behalf of an administrator. DenyReason
 * gathers every failed precondition as combined flags, CanExecute passes only when none was added,
 * and Execute refuses to run otherwise. For each selected user, Execute registers a WAIT action
 * through BOTrainingAction. Unless notifications are skipped, it also sends one mail from the
 * admin template and one from the user template.
 */
using System;
using System.Data;
using System.Linq;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    public class TrainingActionAdminPutUserOnWaitlist : TrainingActionBase
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(TrainingActionAdminPutUserOnWaitlist));

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.WAIT;

        public override BOTrainingAction.TrainingActionDenyReason DenyReason
        {
            get
            {
                // Starts at Unknown and ORs in one flag per failed check, so several reasons can
                // be reported at once; CanExecute treats the untouched Unknown value as allowed.
                var reason = BOTrainingAction.TrainingActionDenyReason.Unknown;
                reason |= TrainingActionContext.TrainingData == null ? BOTrainingAction.TrainingActionDenyReason.MissingTrainingData : 0;
                reason |= TrainingActionContext.TrainingData != null && TrainingActionContext.TrainingData.IsClosed ? BOTrainingAction.TrainingActionDenyReason.TrainingClosed : 0;
                reason |= TrainingActionContext.TrainingData != null && TrainingActionContext.TrainingData.IsCancelled ? BOTrainingAction.TrainingActionDenyReason.TrainingCancelled : 0;
                // A waitlist counts as missing when MaxWaitList is null or not positive, or when
                // no free waitlist seat remains; for example, MaxWaitList 5 with 0 free seats
                // still sets TrainingHasNoWaitlist.
                reason |= TrainingActionContext.TrainingData != null
                          && (!TrainingActionContext.TrainingData.MaxWaitList.HasValue || TrainingActionContext.TrainingData.MaxWaitList <= 0 || TrainingActionContext.TrainingData.TrainingFreeWaitlistSeats <= 0)
                              ? BOTrainingAction.TrainingActionDenyReason.TrainingHasNoWaitlist
                              : 0;
                
                reason |= TrainingActionExecutingUser.UserHasFunction(TrainingActionContext.ExecutingUserLogon, Function.FcnTrainingChangeStatus)
                    ? 0
                    : BOTrainingAction.TrainingActionDenyReason.ExecutingUserNoFunction2;
                
                // The seat-count and status checks run only when users are selected; with a null
                // or empty table they add no flag.
                if (TrainingActionContext.SelectedUsersTable != null && TrainingActionContext.SelectedUsersTable.Rows.Count > 0)
                {
                    // Example: 2 free waitlist seats and 3 selected rows sets
                    // SelectedUsersExceedWaitlistMax.
                    reason |= TrainingActionContext.TrainingData != null
                              && TrainingActionContext.TrainingData.TrainingFreeWaitlistSeats < TrainingActionContext.SelectedUsersTable.Rows.Count
                        ? BOTrainingAction.TrainingActionDenyReason.SelectedUsersExceedWaitlistMax : 0;
                    // Every selected row must have a statusCode equal to the S68_HAS_WAITLIST
                    // name; a single row with another status sets SelectedUsersHaveWrongState.
                    reason |= TrainingActionContext.SelectedUsersTable.AsEnumerable().Any(
                        row => row.Field<string>("statusCode") != BOTraining.BookingStatus.S68_HAS_WAITLIST.ToString()) 
                        ? BOTrainingAction.TrainingActionDenyReason.SelectedUsersHaveWrongState : 0;
                }
                return reason;
            }
        }
        public override bool CanExecute => DenyReason == BOTrainingAction.TrainingActionDenyReason.Unknown;
        
        public TrainingActionAdminPutUserOnWaitlist(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
        }

        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
            }
            // The senders stay null when notifications are skipped; the loop only uses them under
            // the same SkipNotification check.
            IMailSender mailSenderAdmin = null;
            IMailSender mailSenderUser = null;
            if(!TrainingActionContext.SkipNotification)
            { 
               var mailTrainingFactory = new TrainingMailFactory();
                mailSenderAdmin = mailTrainingFactory.GetMailSender("AdminTool.Inhalt.Trainings.UserList.WAIT.Add.Admin", TrainingActionContext);
                mailSenderUser = mailTrainingFactory.GetMailSender("AdminTool.Inhalt.Trainings.UserList.WAIT.Add", TrainingActionContext);
            }
        
            foreach (var recipient in TrainingActionContext.SelectedUsers)
            {
                // Registration goes through the static BOTrainingAction.RegisterTrainingAction
                // rather than the base Registrar, passing the context's reason, expectations,
                // credit-point flag, session codes, hybrid participation and education time.
                BOTrainingAction.RegisterTrainingAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                                                        BOTrainingAction.ActionType.WAIT,
                                                        TrainingActionContext.ItemId, TrainingActionContext.Reason,
                                                        TrainingActionContext.Expectations, TrainingActionContext.NoCreditpoints, TrainingActionContext.VirtualClassroomSessionCodes, hybridParticipation:TrainingActionContext.HybridParticipation, educationTime: TrainingActionContext.EducationTime);
                if (!TrainingActionContext.SkipNotification)
                {
                    // The executing user's mandator is set before each pair of mails is sent.
                    TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
                    mailSenderAdmin.SendEmail(recipient, userId: recipient.UserId);
                    mailSenderUser.SendEmail(recipient, userId: recipient.UserId);
                }
            }
            
            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
