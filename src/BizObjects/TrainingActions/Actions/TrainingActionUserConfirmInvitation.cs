/*
 * Lets a user accept a training invitation addressed to themselves. CanExecute needs exactly one
 * selected user who is invited and is the executing user. Execute then finds the invitation action
 * and loads its training row and user. It runs an INVITE_ACK training action and returns a
 * localized confirmation text.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
    [Serializable]
    [ComVisible(true)]
    public class TrainingActionUserConfirmInvitation : TrainingActionBase
    {
        /// <summary>
        /// CanExecute and Execute both resolve the executing user id through this helper, so it is
        /// set in the constructor.
        /// </summary>
        public TrainingActionUserConfirmInvitation(TrainingActionContext trainingActionContext) : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
        }

        public override BOTrainingAction.ActionType ActionType => BOTrainingAction.ActionType.USER_CONFIRM_INVITATION;

        public override bool CanExecute
        {
            get
            {
                // Take(2) stops after a second match, since only "exactly one" matters: no match
                // or two matches both give false.
                var count = TrainingActionContext.SelectedUsers
                    .Where(u => u.BookingStatus == BOTraining.BookingStatus.S50_INVITED && u.UserId == TrainingActionExecutingUser.UserId(TrainingActionContext.ExecutingUserLogon))
                    .Take(2)
                    .Count();

                return count == 1;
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

            // A null identifier means no invitation action exists for this training and user, and
            // Execute fails.
            Guid? actionId = BOTrainingAction.GetInvitationIdentifier(TrainingActionContext.ItemId, TrainingActionExecutingUser.UserId(TrainingActionContext.ExecutingUserLogon));
            if (!actionId.HasValue)
            {
                return Result.Fail<ItemBookingActionResult>("Invitation identifier for the user and training was not found.");
            }
            System.Data.DataRow info = BOTraining.GetTrainingDataFromAction(actionId.Value);
            if (info == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training data for the invitation was not found.");
            }

            // The user is loaded by joining the row's mandator name and login as mandator\login.
            AppUser user = AppUser.Get($"{info["mandatorName"]}\\{info["login"]}", true);

            string description;
            if (actionId.HasValue)
            {
                description = user.ResourceString("LearnerDesktop.Trainings.AcknowledgeTrainingInvitation.ConfirmInvitation");
                // Placeholders {0} to {4} receive surname, last name, title, start date and end
                // date, in that order.
                description = string.Format(description, user.Surname, user.Lastname, info["title"], info["startDate"], info["endDate"]);

                // Records the acknowledgement as a Pull-workflow training action. The outcome of
                // ExecuteAction does not change the result returned.
                BOTrainingAction action = new BOTrainingAction(user.Mandator, user, BOTrainingAction.ActionType.INVITE_ACK,
                    user.UserId, new BOTrainingAction.Training(info, BOTraining.WorkflowType.Pull), true, true, false, false);

                action.ExecuteAction();
            }
            else
            {
                description = user.ResourceString("LearnerDesktop.Trainings.AcknowledgeTrainingInvitation.InvitationConfirmed");
                description = string.Format(description, user.Surname, user.Lastname, info["title"], info["startDate"], info["endDate"]);
            }

            return Result.Ok(new ItemBookingActionResult { Description = description });
        }
    }
}
