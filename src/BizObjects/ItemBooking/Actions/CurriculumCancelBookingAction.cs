/*
 * Cancels a learner's curriculum module booking together with their bookings on each of its
 * training events. CanExecute requires the module booking to be in the Booked state and every
 * training context to offer a self-cancel action that can execute. Execute then works in one
 * transaction: it cancels each training and resets that training's cancel status through a freshly
 * built training context. It also deletes the direct module assignment and registers the
 * BookingCancelled request and status under the user resolved from the executing logon. Mails are
 * sent after the commit, and a mail failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Transactions;
using log4net;
using Veldabex.BizObjects.ItemBooking.Context;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.TrainingActions.Actions;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
    [ComVisible(true)]
    public class CurriculumCancelBookingAction : ItemBookingActionBase
    {
        /// <summary>
        /// Class-wide logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IMailSenderFactory<IModuleNotificationContext> _itemActionMailManager;
        /// <summary>
        /// Resolves the executing logon to a user id for the cancellation records; it is built in
        /// the constructor, not passed in.
        /// </summary>
        private readonly IActionExecutingUser _executingUser;

        public CurriculumCancelBookingAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar)
            : base(bookingContext, registrar)
        {
            _executingUser = new ActionExecutingUser();
            _itemActionMailManager = new ModuleMailFactory();
        }

        public override BOUserItemBookings.ActionType ActionType =>
            BOUserItemBookings.ActionType.CURRICULUM_CANCEL_BOOKING;

        /// <summary>
        /// Check if action can be execute
        /// </summary>
        /// <returns>Return true if action can be executed</returns>
        public override bool CanExecute
        {
            get
            {
                // With no training contexts, only the Booked state decides. Any training without a
                // self-cancel action, or whose action cannot execute, blocks the whole
                // cancellation. The && short-circuits, so once the result is false no further
                // CanExecute calls are made.
                var actionResult = BookingContext.State == BookingState.Booked;

                foreach (var trainingContext in ((CurriculumBookingContext)BookingContext).TrainingContexts)
                {
                    var trainingCancelAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING);
                    actionResult = actionResult && trainingCancelAction != null && trainingCancelAction.CanExecute;
                }

                return actionResult;
            }
        }

        /// <summary>
        /// Execute action
        /// </summary>
        /// <returns>Return result of executed action</returns>
        public override Result<ItemBookingActionResult> Execute()
        {
            // The preconditions are evaluated again at execution time, so an earlier CanExecute
            // result that is now stale cannot be relied on.
            var actionResult = CanExecute;

            if (!actionResult)
            {
                _log.ErrorFormat($"Curriculum modul cancel booking failed for user={BookingContext.UserId}, modul={BookingContext.ItemId}");
                return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum cancel booking - preconditios not fulfilled.");
            }

            if (actionResult)
            {
                // Any return inside this block leaves without calling Complete, so disposing the
                // scope rolls back the cancels and resets already done for earlier trainings.
                using (var transactionScope = new TransactionScope())
                {
                    foreach (var trainingContext in ((CurriculumBookingContext)BookingContext).TrainingContexts)
                    {
                        trainingContext.SkipNotification = true;

                        // cancel
                        var trainingCancelAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING);
                        // The && stops before Execute when no cancel action exists, and that case
                        // counts as failure.
                        actionResult &= trainingCancelAction != null && trainingCancelAction.Execute().Success;

                        if (!actionResult)
                        {
                            _log.ErrorFormat($"Training cancel failed for user={BookingContext.UserId}, training={trainingContext.TrainingId}");
                            return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum cancel booking - failing to cancel training booking.");
                        }

                        // Queried after the cancel above, for the training context's executing
                        // user. The third argument is false here, while the booking action passes
                        // the mandator's multi-mandator setting.
                        var usersListForResetAction = BOTraining.GetUsersForTrainingForValidation(trainingContext.ItemId, new List<int>() { trainingContext.ExecutingUserId }, false);

                        // Starts as an empty table, so a failed lookup does not abort; the reset
                        // action is then given no user rows.
                        var trainingUserStatusDataTable = TrainingActionHelper.ConvertToDataTable(new List<TrainingActionUserStatus>());

                        if (usersListForResetAction.Success)
                        {
                            trainingUserStatusDataTable = TrainingActionHelper.ConvertToDataTable(usersListForResetAction.Value);
                        }

                        // reset to bookable
                        var userResetTrainingCancelContext = new TrainingActionContext(
                            trainingContext.ItemId,
                            () => trainingUserStatusDataTable,
                            trainingContext.ExecutingUserId,
                            trainingContext.ExecutingUserLogon,
                            trainingContext.MandatorId,
                            trainingContext.TrainingData,
                            trainingId: trainingContext.TrainingId);

                        // The reset runs through a new context built from the same training,
                        // identities and training data, differing only in its user table. A
                        // missing action or a failed reset aborts and rolls back.
                        var trainingResetCancelAction = userResetTrainingCancelContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_RESET_CANCEL_STATUS);
                        actionResult &= trainingResetCancelAction != null && trainingResetCancelAction.Execute().Success;

                        if (!actionResult)
                        {
                            _log.ErrorFormat($"Training reset cancel status failed for user={BookingContext.UserId}, training={trainingContext.TrainingId}");
                            return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum cancel booking - failing to reset cancel status.");
                        }
                    }

                    // Combined with &=, so a false result still lets the steps below run but
                    // prevents the commit.
                    actionResult &= BOUserItemAssignment.DeleteDirectAssignment(BookingContext.UserId, BookingContext.ItemId);

                    // The registrations record the user behind ExecutingUserLogon; the booking
                    // action passes BookingContext.UserId instead.
                    int userId = _executingUser.UserId(BookingContext.ExecutingUserLogon);

                    actionResult &= Registrar.RegisterUserItemRequest(BookingContext, BookingState.BookingCancelled, userId);

                    // The status is registered only after the request registration succeeded;
                    // otherwise the method fails without registering the status.
                    if (actionResult)
                    {
                        actionResult &= Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.BookingCancelled, userId);
                    }

                    // Every module-level failure returns here, so after this check actionResult is
                    // always true.
                    if (!actionResult)
                    {
                        _log.ErrorFormat($"Curriculum modul cancel booking failed for user={BookingContext.UserId}, modul={BookingContext.ItemId}");
                        return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum cancel booking - failing to cancel modul booking.");
                    }

                    if (actionResult)
                    {
                        transactionScope.Complete();
                    }
                }
            }

            // Mails are tried only after the commit, outside the transaction. Any exception is
            // logged and swallowed, so the cancellation result is kept.
            if (actionResult)
            {
                // send mails
                try
                {
                    var user = BOUser.SelectByID(BookingContext.UserId);
                    var mandator = BOMandator.GetMandator(DbUtil.GetColumnValue<Guid>(user, "mandator_id"));
                    var modul = BOModules.Instance.GetModule(BookingContext.ItemId);

                    string titleToDisplay = DbUtil.GetColumnValue<string>(modul, "titleForLearners");
                    string availableFrom = modul["availableFrom"].ToString();
                    string availableTo = modul["availableTo"].ToString();

                    Guid itemId = BookingContext.ItemId;
                    int userId = Convert.ToInt32(user["user_id"]);
                    string userName = user["descUserCn"].ToString();
                    string userLastname = user["lastname"].ToString();
                    // A DBNull first name or email becomes an empty string in the mail context.
                    string userFirstname = user["firstname"] != DBNull.Value ? user["firstname"].ToString() : "";
                    int userLanguageId = Convert.ToInt32(user["Language_ID"]);
                    string userEmail = user["email"] != DBNull.Value ? user["email"].ToString() : "";

                    Guid? itemPreTest = null;

                    var context = new ModuleNotificationContext(titleToDisplay, availableFrom, availableTo, itemId,
                        new AffectedUser(userId, userName, userLastname, userFirstname, userLanguageId, userEmail, itemPreTest, Gender.none), BookingContext.MandatorId);

                    // Both senders share one notification context and differ only by template key:
                    // one for the learner command, one for the admin notification of the
                    // cancellation.
                    var mailUserSender = _itemActionMailManager.GetMailSender("Learner.Curriculum.User.Command.CANCEL", context);
                    var mailAdminSender = _itemActionMailManager.GetMailSender("Leaner.Curriculum.Admin.Notify.CANCEL", context);

                    var mailRecipient = BookingContext.MailRecipient;

                    // Without a mail recipient on the booking context no mail is sent. When there
                    // is one, both mails go to that same recipient.
                    if (mailRecipient != null)
                    {
                        mailUserSender.SendEmail(mailRecipient, userId: mailRecipient.UserId);
                        mailAdminSender.SendEmail(mailRecipient, userId: mailRecipient.UserId);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("Error occured while trying to send an email to learner/admin in CurriculumCancelBookingAction class.\n" + e.Message);
                }
            }

            // Every failure has already returned by this point, so this always returns Ok with an
            // empty result object.
            ItemBookingActionResult toReturn = new ItemBookingActionResult();

            return !actionResult
                ? Result.Fail<ItemBookingActionResult>("Failed to execute curriculum cancel booking action.")
                : Result.Ok(toReturn);
        }
    }
}
