/*
 * Books a learner onto a curriculum module together with one training event for each of its
 * training titles, then sends booking mails. CanExecute checks three things: the curriculum
 * context supplies one training context per title, each training is either already booked for a
 * user or can be self-booked, and the trainings start in the future in strictly increasing order.
 * Execute checks these again and then works inside one transaction. It cancels other active
 * bookings the user holds on the same titles, self-books each bookable training, creates the
 * direct module assignment and registers the Booked request and status. Mails go out only after
 * the transaction commits, and a mail failure does not change the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Transactions;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking.Context;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.WaitingListAdvancement;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
    [ComVisible(true)]
    public class CurriculumBookingDirectAction : ItemBookingActionBase
    {
        /// <summary>
        /// Class-wide logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Creates the learner and admin mail senders used after a successful booking; it is built
        /// in the constructor, not passed in.
        /// </summary>
        private readonly Veldabex.BizObjects.Mail.IMailSenderFactory<IModuleNotificationContext> _itemActionMailManager;

        /// <summary>
        /// The booking context must be a CurriculumBookingContext, because CanExecute and Execute
        /// both cast it to that type and the cast throws InvalidCastException for any other
        /// implementation.
        /// </summary>
        public CurriculumBookingDirectAction(IExtendedCurriculumBookingContext bookingContext, IItemBookingActionRegistrar registrar)
            : base(bookingContext, registrar)
        {
            _itemActionMailManager = new ModuleMailFactory();
        }

        public override BOUserItemBookings.ActionType ActionType => BOUserItemBookings.ActionType.CURRICULUM_BOOKING;

        /// <summary>
        /// Check if action can be execute
        /// </summary>
        /// <returns>Return true if action can be executed</returns>
        public override bool CanExecute
        {
            get
            {
                var canExecute = true;

                // Loads the training titles of the module identified by ItemId. If their count
                // differs from the number of training contexts, a missing or extra training
                // rejects the whole booking before any per-training check runs.
                var boExtendedCurriculum = new BOExtendedCurriculum();
                var titles = boExtendedCurriculum.GetTrainingTitleTabsForXtcModule(BookingContext.ItemId);

                if (titles.Count != ((CurriculumBookingContext)BookingContext).TrainingContexts.Count)
                {
                    return false;
                }

                // Starts at the current time, so the first training must start in the future.
                // Afterwards it holds the end of the last training that had an end date. Example:
                // if the first training ends on day 3 and the next starts on day 2, the check
                // fails. A training without an end date keeps the earlier end for the next
                // comparison.
                var prevTrainingEndDate = DateTime.Now;

                foreach (var trainingContext in ((CurriculumBookingContext)BookingContext).TrainingContexts)
                {
                    var userTrainingBookAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_SELF_BOOKING);

                    // A training passes when exactly one selected user is in S30_BOOKED, or when a
                    // self-booking action exists and can execute. Two booked users fail it, and so
                    // do no booked users with no usable self-booking action. Because &= always
                    // evaluates its right side, the remaining trainings are still checked after
                    // one fails.
                    canExecute &= trainingContext.SelectedUsers.Where(u => u.BookingStatus == BOTraining.BookingStatus.S30_BOOKED).Count() == 1 ||
                                  (userTrainingBookAction != null && userTrainingBookAction.CanExecute);

                    // A training with no start date fails the check, and so does one that starts
                    // at or before the previous end.
                    canExecute &= trainingContext.TrainingData.StartDate.HasValue && trainingContext.TrainingData.StartDate.Value > prevTrainingEndDate;

                    if (trainingContext.TrainingData.EndDate.HasValue)
                    {
                        prevTrainingEndDate = trainingContext.TrainingData.EndDate.Value;
                    }
                }

                return canExecute;
            }
        }

        /// <summary>
        /// Execute action
        /// </summary>
        /// <returns>Return result of executed action</returns>
        public override Result<ItemBookingActionResult> Execute()
        {
            // The preconditions are evaluated again at execution time, so an earlier CanExecute
            // result that is now stale cannot let an invalid booking through.
            var actionResult = CanExecute;

            if (!actionResult)
            {
                _log.ErrorFormat($"Curriculum modul booking failed for user={BookingContext.UserId}, modul={BookingContext.ItemId}");
                return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - preconditios not fulfilled.");
            }

            if (actionResult)
            {
                // Every return inside this block leaves without calling Complete. Disposing the
                // scope then rolls back all cancellations, bookings and registrations done so far,
                // so only a fully successful pass commits.
                using (var transactionScope = new TransactionScope())
                {
                    foreach (var trainingContext in ((CurriculumBookingContext)BookingContext).TrainingContexts)
                    {
                        // Set on each training context before any of its training actions run
                        // here.
                        trainingContext.SkipNotification = true;

                        // cancel
                        if (BOTraining.IsUserBookedOnTrainingTitle(BookingContext.MandatorId, trainingContext.TrainingData.TrainingTitleId, BookingContext.UserId))
                        {
                            // If the user already holds a booking on this training's title, loads
                            // the user's future training statuses. A failed lookup aborts the
                            // whole booking.
                            var usersValidation = BOTraining.GetUserTrainingStatusesInTheFuture(BookingContext.UserId);

                            if (usersValidation.Failure)
                            {
                                return Result.Fail<ItemBookingActionResult>("Can not cancel booking of other training from the same training title.");
                            }

                            // Keeps only other events of the same title that are still active,
                            // meaning neither bookable nor cancelled. The event being booked now
                            // is excluded, so it is not cancelled.
                            var userActiveTrainingStatusesList = usersValidation.Value.Where(s => s.TrainingTitle_id == trainingContext.TrainingData.TrainingTitleId &&
                                                                                                  s.Training_id != trainingContext.ItemId &&
                                                                                                  s.StatusCode != BOTraining.BookingStatus.S20_BOOKABLE.ToString() &&
                                                                                                  s.StatusCode != BOTraining.BookingStatus.S60_CANCELLED.ToString()).ToList();

                            // The user is loaded only when something must be cancelled. Exec is
                            // used only inside the loop below, which runs only when the list is
                            // non-empty, so the null branch is never dereferenced.
                            var exec = userActiveTrainingStatusesList.Any()
                                       ? AppUser.Get(BookingContext.UserId, includeRoles: false)
                                       : null;

                            foreach (var userStatus in userActiveTrainingStatusesList)
                            {
                                // Fetches this user's status for the other event, passing the
                                // mandator's multi-mandator setting for trainings. On success, the
                                // rows become the user table of the cancel context.
                                var users = BOTraining.GetUsersForTrainingForValidation(userStatus.Training_id, new List<int> { BookingContext.UserId }, exec.Mandator.TrainingsMultiMandator);

                                if (users.Success)
                                {
                                    // Rebuilds the training data from the stored event row,
                                    // because the other event has no training context of its own.
                                    // Dates, ints and guids go through CommonHelper conversions,
                                    // while title and location are read with ToString.
                                    var trainingBasic = BOTraining.GetTrainingBasic(exec.MandantId, userStatus.Training_id);

                                    var trainingData = new TrainingActions.TrainingActionContextData
                                    {
                                        Title = trainingBasic["title"].ToString(),
                                        StartDate = CommonHelper.GetDate(trainingBasic["startDate"]),
                                        EndDate = CommonHelper.GetDate(trainingBasic["endDate"]),
                                        BufferBefore = CommonHelper.GetInt(trainingBasic["bufferBefore"]),
                                        BufferAfter = CommonHelper.GetInt(trainingBasic["bufferAfter"]),
                                        Location = trainingBasic["location"].ToString(),
                                        TrainingTitleId = CommonHelper.GetGuid(trainingBasic["trainingTitle_id"]),
                                        OrganizerId = CommonHelper.GetGuid(trainingBasic["organizer_id"])
                                    };

                                    // A separate context for the other event, run as the learner,
                                    // so the cancel is a self-cancellation. Its user table is
                                    // supplied through a delegate built from the validation
                                    // result.
                                    var userCancelBookingTrainingContext = new TrainingActions.TrainingActionContext(
                                        userStatus.Training_id,
                                        () => TrainingActions.TrainingActionHelper.ConvertToDataTable(users.Value),
                                        exec.UserId,
                                        exec.LogonName,
                                        exec.MandantId,
                                        trainingData,
                                        trainingId: userStatus.Training_id);

                                    var trainingCancelAction = userCancelBookingTrainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING);
                                    // A missing cancel action counts as failure, because the
                                    // null-conditional yields null, which is not equal to true.
                                    actionResult &= trainingCancelAction?.Execute().Success == true;

                                    if (!actionResult)
                                    {
                                        _log.ErrorFormat($"Extended curriculum booking failed because cancelling previously booked training failed for user={BookingContext.UserId}, training={userStatus.Training_id}, status={userStatus.StatusCode}");
                                        return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to cancel existing training booking.");
                                    }
                                }
                                else
                                {
                                    // A failed status lookup for an event that must be cancelled
                                    // also aborts the booking and rolls back; that event is not
                                    // skipped.
                                    _log.ErrorFormat($"Abort xt-c booking because getting user status for cancelling previously booked training event failed for user={BookingContext.UserId}, training={userStatus.Training_id}, status={userStatus.StatusCode}");
                                    return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to cancel existing training booking.");
                                }
                            }
                        }

                        // Self-books only when the booking user is selected in S20_BOOKABLE. A
                        // training where that user is already booked is left as it is.
                        if (trainingContext.SelectedUsers.Any(u => u.BookingStatus == BOTraining.BookingStatus.S20_BOOKABLE && u.UserId == BookingContext.UserId))
                        {
                            var userTrainingBookAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_SELF_BOOKING);
                            // A missing self-booking action makes this false, as above, and aborts
                            // with a rollback.
                            actionResult &= userTrainingBookAction?.Execute().Success == true;

                            if (!actionResult)
                            {
                                _log.ErrorFormat($"Training booking failed for user={BookingContext.UserId}, training={trainingContext.TrainingId}");
                                return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to book training.");
                            }
                        }
                    }

                    // These module-level steps run only after every training succeeded. Because &=
                    // does not short-circuit, all three calls run even when an earlier one returns
                    // false. Any false result skips Complete and rolls back. BookingContext.UserId
                    // is passed as the last argument to both registrations.
                    actionResult &= BOUserItemAssignment.CreateDirectAssignment(BookingContext.UserId, BookingContext.ItemId);

                    actionResult &= Registrar.RegisterUserItemRequest(BookingContext, BookingState.Booked, BookingContext.UserId);
                    actionResult &= Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.Booked, BookingContext.UserId);

                    if (actionResult)
                    {
                        transactionScope.Complete();
                    }
                }
            }

            // Mails are tried only after a committed booking, outside the transaction. Any
            // exception is logged and swallowed, so the successful result is kept.
            if (actionResult)
            {
                // send mails
                try
                {
                    // The mail context is built from the user and module rows. A DBNull first name
                    // or email becomes an empty string.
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
                    string userFirstname = user["firstname"] != DBNull.Value ? user["firstname"].ToString() : "";
                    int userLanguageId = Convert.ToInt32(user["Language_ID"]);
                    string userEmail = user["email"] != DBNull.Value ? user["email"].ToString() : "";

                    Guid? itemPreTest = null;

                    var context = new ModuleNotificationContext(titleToDisplay, availableFrom, availableTo, itemId,
                        new AffectedUser(userId, userName, userLastname, userFirstname, userLanguageId, userEmail, itemPreTest, Gender.none), BookingContext.MandatorId);

                    // Both senders share one notification context and differ only by template key:
                    // one for the learner command, one for the admin notification.
                    var mailUserSender = _itemActionMailManager.GetMailSender("Learner.Curriculum.User.Command.BOOK", context);
                    var mailAdminSender = _itemActionMailManager.GetMailSender("Learner.Curriculum.Admin.Notify.BOOK", context);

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
                    _log.Error("Error occured while trying to send an email to learner in CurriculumBookingDirectAction class.\n" + e.Message);
                }
            }

            // Success carries an empty result object. A failure reaching this point can only come
            // from the module-level steps, since earlier failures return directly.
            ItemBookingActionResult toReturn = new ItemBookingActionResult();

            return !actionResult
                       ? Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking direct action.")
                       : Result.Ok(toReturn);
        }
    }
}
