/*
 * Lets a learner put themselves on a training's waitlist. CanExecute checks that the training is
 * open, not cancelled and has a positive waitlist size with a free seat. It also requires exactly
 * one selected user in S68_HAS_WAITLIST status. Execute adds two further context checks, then
 * registers a WAIT action for each selected user and always sends an admin mail and a user mail,
 * with no SkipNotification check.
 */
using System;
using System.Linq;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    public class TrainingActionUserPutSelfOnWaitlist : TrainingActionBase
    {
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        public TrainingActionUserPutSelfOnWaitlist(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        /// <summary>
        /// Allows every collaborator, including the executing user and the mail factory, to be
        /// supplied, while the other constructor creates the default implementations.
        /// </summary>
        public TrainingActionUserPutSelfOnWaitlist(TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser,
                                                   ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar,
                                                   IMailSenderFactory<ITrainingActionContext> trainingActionMailManager) : base(trainingActionContext, trainingActionRegistrar,
                                                                                                                                      bookingRegistrar)
        {
            TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
        }

        /// <summary>
        /// The MaxWaitList is &gt; 0 pattern is false for null. The last test counts only users in
        /// S68 status, so two such users give a count of 2 and deny the action.
        /// </summary>
        public override bool CanExecute => TrainingActionContext.TrainingData != null && !TrainingActionContext.TrainingData.IsClosed
                                                                                      && !TrainingActionContext.TrainingData.IsCancelled
                                                                                      && TrainingActionContext.TrainingData.MaxWaitList is > 0
                                                                                      && TrainingActionContext.TrainingData.TrainingFreeWaitlistSeats > 0
                                                                                      && TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S68_HAS_WAITLIST).Count() == 1;

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.USER_PUT_SELF_TO_WAITINGLIST;
    
        public override Result<ItemBookingActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
            }

            // These checks run after CanExecute and fail with a message when the item id is
            // Guid.Empty or the organiser id is null.
            if (TrainingActionContext.ItemId == Guid.Empty)
            {
                return Result.Fail<ItemBookingActionResult>("Training ID in context was empty.");
            }

            if (TrainingActionContext.TrainingData.OrganizerId == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            var mailSenderAdmin = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.Command.WAIT", TrainingActionContext);
            var mailSenderUser = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.User.Command.WAIT", TrainingActionContext);

            // The mandator is set once before the loop, not per recipient.
            TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);

            foreach (var recipient in TrainingActionContext.SelectedUsers)
            {
                // The credit-point flag is passed as false and no virtual classroom session codes
                // are passed, whereas the admin waitlist action takes both from the context.
                Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId, BOTrainingAction.ActionType.WAIT, TrainingActionContext.ItemId, false,
                                         TrainingActionContext.Reason, TrainingActionContext.Expectations, null, hybridParticipation: TrainingActionContext.HybridParticipation);
                mailSenderAdmin.SendEmail(recipient, userId: recipient.UserId);
                mailSenderUser.SendEmail(recipient, userId: recipient.UserId);
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
