/*
 * Removes every selected user whose booking status is waiting from a training's waiting list, on
 * behalf of a user who holds the change-status function. Execute first rechecks CanExecute, then
 * checks that the context has a training id and an organizer. For each waiting user it registers a
 * DELETE_FROM_WAITINGLIST action, unregisters the direct assignment and, unless notifications are
 * skipped, sends up to three mails. The first user whose registration or unregistration fails ends
 * the run with a failure, and users handled before it stay processed.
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
    public class TrainingActionAdminDeleteUserFromWaitingList : TrainingActionBase
    {
        /// <summary>
        /// Builds the mail senders, each looked up by a resource key together with the training
        /// context.
        /// </summary>
        private readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;

        /// <summary>
        /// The parameterless setup creates its own executing-user lookup and mail factory, and the
        /// base constructor that takes only the context supplies the registrars.
        /// </summary>
        public TrainingActionAdminDeleteUserFromWaitingList(TrainingActionContext trainingActionContext)
            : base(trainingActionContext)
        {
            TrainingActionExecutingUser = new ActionExecutingUser();
            _trainingActionMailManager = new TrainingMailFactory();
        }

        /// <summary>
        /// Takes every collaborator from the caller, so lookups, registrars and mail can be
        /// replaced with other implementations.
        /// </summary>
        public TrainingActionAdminDeleteUserFromWaitingList(TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser,
            ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar, IMailSenderFactory<ITrainingActionContext> trainingActionMailManager)
            : base(trainingActionContext, trainingActionRegistrar, bookingRegistrar)
        {
            TrainingActionExecutingUser = trainingActionExecutingUser;
            _trainingActionMailManager = trainingActionMailManager;
        }

        public override BOTrainingAction.ActionType ActionType
        {
            get { return BOTrainingAction.ActionType.DELETE_FROM_WAITINGLIST; }
        }

        public override bool CanExecute
        {
            get
            {
                // Both parts must hold. Example: with selection [waiting, booked] and the function
                // granted this is true, and Execute then processes only the waiting user.
                return TrainingActionExecutingUser.UserHasFunction(TrainingActionContext.ExecutingUserLogon, Function.FcnTrainingChangeStatus)
                       && TrainingActionContext.SelectedUsers.Any(u => u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING);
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

            if (TrainingActionContext.TrainingData.OrganizerId == null)
            {
                return Result.Fail<ItemBookingActionResult>("Training Organiser ID in context was null.");
            }

            // The senders and tenant stay null when notifications are skipped; they are only used
            // under the same SkipNotification guard inside the loop.
            IMailSender adminMail = null, calendarCancelMail = null, userCancelAdminMail = null;
            Mandator tenant = null;
            if (!TrainingActionContext.SkipNotification)
            {
                adminMail = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.CANCEL", TrainingActionContext);
                calendarCancelMail = _trainingActionMailManager.GetMailSender("Process.Inhalt.Trainings.UserList.CANCEL.ICS.CANCEL", TrainingActionContext);
                userCancelAdminMail = _trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.CANCEL.Admin", TrainingActionContext);
                tenant = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
            }

            // Applies the same waiting filter as CanExecute, so users in any other status are left
            // untouched.
            foreach (MailRecipient recipient in TrainingActionContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S27_IS_WAITING))
            {
                bool success = true;
                var actionId = Registrar.RegisterAction(recipient.UserId, TrainingActionContext.ExecutingUserId,
                    BOTrainingAction.ActionType.DELETE_FROM_WAITINGLIST, TrainingActionContext.ItemId, noCreditpoints: false,
                    TrainingActionContext.Reason, TrainingActionContext.Expectations);

                // RegisterAction signals failure by returning an empty Guid.
                success = actionId != Guid.Empty;
                if (!success)
                {
                    return Result.Fail<ItemBookingActionResult>("Can not register training action for {0}", TrainingActionContext.TrainingData.Title);
                }

                // success is already true here, so the &= simply takes the unregistration result.
                success &= BookingRegistrar.UnregisterDirectAssignment(recipient.UserId, TrainingActionContext.ItemId);
                if (!success)
                {
                    return Result.Fail<ItemBookingActionResult>("Can not unregister direct assignment for training {0}", TrainingActionContext.TrainingData.Title);
                }
                
                if (!TrainingActionContext.SkipNotification)
                {
                    adminMail.SendEmail(recipient, null, recipient.UserId);

                    // A calendar cancellation is built only when the training has a start date,
                    // because the ICS item needs a start value. The meeting flag is set for Teams
                    // or hybrid trainings, and the organizer address is looked up from the tenant
                    // id, the organizer id and the tenant's default ICS organizer address and
                    // name.
                    if (TrainingActionContext.TrainingData.StartDate.HasValue)
                    {
                        var icsMessageContent = AppointmentMailsICS.BuildICSItemFromTraining(TrainingActionContext.ItemId,
                            TrainingActionContext.TrainingData.StartDate.Value, TrainingActionContext.TrainingData.EndDate,
                            TrainingActionContext.TrainingData.Title,
                            TrainingActionContext.TrainingData.TitleForLearners, TrainingActionContext.TrainingData.Location,
                            TrainingActionContext.TrainingData.Description, TrainingActionContext.TrainingData.ExternalLink,
                            TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid, AppointmentMailsICS.Method.CANCEL,
                            recipient.Email,
                            BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(
                                tenant.Id, TrainingActionContext.TrainingData.OrganizerId,
                                tenant.MailDefaultOrganizerAddressICS,
                                tenant.MailDefaultOrganizerICSFriendlyName).OUMailAddress.Address, null);

                        // The content type carries the CANCEL method, matching the method passed
                        // to the ICS builder, so the recipient's calendar treats the item as a
                        // cancellation.
                        calendarCancelMail.SendEmail(recipient, null, recipient.UserId, $"text/calendar; method={AppointmentMailsICS.Method.CANCEL}", icsMessageContent);
                    }

                    userCancelAdminMail.SendEmail(recipient, null, recipient.UserId);
                }
            }

            // Success carries an empty result with no title or description.
            return Result.Ok(new ItemBookingActionResult());
        }
    }
}
