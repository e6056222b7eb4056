/*
 * Lets a learner remove themselves from a training's waiting list. CanExecute needs the mandator
 * to allow learner interaction and exactly one selected user who is waiting and matches the
 * executing logon. Execute checks the training id and organizer, then for that user registers a
 * USER_DELETE_SELF_FROM_WAITINGLIST action, unregisters the direct assignment and sends a learner
 * cancel mail and a second cancel mail. A failed registration or unregistration returns a failure
 * naming the training title.
 */
using System.Linq;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]

    public class TrainingActionUserDeleteSelfFromWaitingList : TrainingActionBase
    {
        /// <summary>
        /// Supplies the two cancel-mail senders, looked up by resource key together with the
        /// training context.
        /// </summary>
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        /// <summary>
        /// Creates its own executing-user lookup and mail factory, and the base constructor
        /// supplies the registrars.
        /// </summary>
        public TrainingActionUserDeleteSelfFromWaitingList(TrainingActionContext trainingActionContext)
            : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        /// <summary>
        /// Takes every collaborator from the caller so each can be replaced with another
        /// implementation.
        /// </summary>
        public TrainingActionUserDeleteSelfFromWaitingList(TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser,
            ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar, IMailSenderFactory<ITrainingActionContext> trainingActionMailManager)
            : base(trainingActionContext, trainingActionRegistrar, bookingRegistrar)
        {
            TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
        }

        public override BOTrainingAction.ActionType ActionType
        {
            get { return BOTrainingAction.ActionType.USER_DELETE_SELF_FROM_WAITINGLIST; }
        }

        public override bool CanExecute
        {
            // Take(2) stops after a second match, so the count is 0, 1 or 2. Example: the learner
            // listed twice as waiting gives 2, and the result is false.
            get { return !TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId).DisableTrainingsLearnerInteraction && TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING && u.UserId == TrainingActionExecutingUser.UserId(TrainingActionContext.ExecutingUserLogon)).Take(2).Count() == 1; }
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

            if (TrainingActionContext.TrainingData.OrganizerId == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            var seatCancelMail = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.Command.CANCEL", TrainingActionContext);
            var adminCancelMail = _trainingActionMailManager.GetMailSender("Learner.Trainings.Main.User.Command.CANCEL", TrainingActionContext);

            var sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
            // Repeats the CanExecute filter, so when the check has just passed the loop body runs
            // for exactly one user. UserId is evaluated again for each selected element.
            foreach (MailRecipient recipient in TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING && u.UserId == TrainingActionExecutingUser.UserId(TrainingActionContext.ExecutingUserLogon)))
            {
                bool success = true;
                var actionId = Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                    BOTrainingAction.ActionType.USER_DELETE_SELF_FROM_WAITINGLIST, 
                    TrainingActionContext.ItemId, noCreditpoints: false,
                    TrainingActionContext.Reason, TrainingActionContext.Expectations);

                // An empty Guid from RegisterAction means the action could not be recorded.
                success = actionId != Guid.Empty;

                if (!success)
                {
                    return Result.Fail<ItemBookingActionResult>("Can not register training action for {0}", TrainingActionContext.TrainingData.Title);
                }

                // success is true here, so the &= takes the unregistration result directly.
                success &= BookingRegistrar.UnregisterDirectAssignment(recipient.UserId, TrainingActionContext.ItemId);
                if (!success)
                {
                    return Result.Fail<ItemBookingActionResult>("Can not unregister direct assignment for training {0}", TrainingActionContext.TrainingData.Title);
                }
                
                // Both mails are sent only after the assignment has been unregistered.
                seatCancelMail.SendEmail(recipient, null, recipient.UserId);
                adminCancelMail.SendEmail(recipient, null, recipient.UserId);
            }

            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
