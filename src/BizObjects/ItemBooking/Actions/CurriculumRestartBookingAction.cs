/*
 * Restarts a curriculum module booking for one learner. CanExecute checks every training context
 * of the module, and Execute then runs one transaction over them. For each training, Execute first
 * cancels the learner's other active bookings on the same training title, then books the training
 * if the learner's status on it is still bookable. CanExecute walks TrainingContexts in order and
 * carries the previous training's end date forward, so each bookable training must start after the
 * one before it. Execute re-runs CanExecute and returns on the first failing step, which disposes
 * the transaction scope without completing it. BookingContext must be both an
 * IExtendedCurriculumBookingContext and a CurriculumBookingContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.BizObjects.ItemBooking.Context;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.TrainingActions.Actions;
using System.Transactions;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	/// <summary>
	/// This action revokes existing training booking (if there is one) and books newly selected training.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class CurriculumRestartBookingAction : CurriculumBookingDirectAction
	{
		/// <summary>
		/// Records failed preconditions and each cancel or booking step that fails during Execute.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CurriculumRestartBookingAction));

		private readonly IMailSenderFactory<IModuleNotificationContext> _itemActionMailManager;

		/// <summary>
		/// The signature requires an extended curriculum context, which CanExecute needs for its
		/// BookingDate checks.
		/// </summary>
		public CurriculumRestartBookingAction(IExtendedCurriculumBookingContext bookingContext, IItemBookingActionRegistrar registrar)
			: base(bookingContext, registrar)
		{
			_itemActionMailManager = new ModuleMailFactory();
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.CURRICULUM_RESTART_BOOKING; }
		}

		public override bool CanExecute
		{
			// During validation we must consider restart possibility of all trainings within one module.
			// Curriculum restart booking action allows booking of multiple trainings at once.
			// If any of the training booking/cancellation cannot be executed then operation must fail.
			get
			{
				// don't execute action if booking date hasn't been selected
				if (!(BookingContext is IExtendedCurriculumBookingContext) ||
					(BookingContext as IExtendedCurriculumBookingContext).BookingDate == null)
					return false;

				var moduleExecutorQueryAdmin = new BOExtendedCurriculum();

				// Each training's result is combined with &=, so one failing training makes the
				// whole result false, although the loop still visits every training.
				bool canExecute = true;
				// Starts at the current time, so the first bookable training must start in the
				// future. Later the bar moves to each training's end date: if the first training
				// ends at 12:00, a bookable second training must start after 12:00.
				DateTime minTrainingStartDate = DateTime.Now;

				foreach (TrainingActionContext trainingContext in (BookingContext as CurriculumBookingContext).TrainingContexts)
				{
					// A null result means this context offers no self-booking action for the
					// training; later checks branch on that.
					TrainingActionBase bookingAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_SELF_BOOKING);

					// These statuses count as the learner already holding a place on the training.
					var bookedStates = new List<BOTraining.BookingStatus>
							{
								BOTraining.BookingStatus.S30_BOOKED,
								BOTraining.BookingStatus.S50_INVITED,
								BOTraining.BookingStatus.S55_INVITATION_ACKNOWLEDGED,
								BOTraining.BookingStatus.S82_WAS_PRESENT,
								BOTraining.BookingStatus.S85_PARTICIPATED_NO_POLLS,
								BOTraining.BookingStatus.S90_PARTICIPATED,
                                BOTraining.BookingStatus.S83_CLOSED,
                            };

					// Passes when exactly one selected user is in a booked status, or when a
					// self-booking action exists and can execute; two booked users fail the first
					// test.
					canExecute &= trainingContext.SelectedUsers.Where(u => bookedStates.Contains(u.BookingStatus)).Count() == 1 ||
								  bookingAction != null && bookingAction.CanExecute;

					#region check existing trainings in the future (exclude on closing)
					// For a training the learner cannot self-book, the executing user's status
					// date must fall on or after the chosen booking date, comparing dates only.
					// The same day passes, a day earlier fails, and a missing entry fails.
					if (bookingAction == null)
					{
						// there is a booking of this training for this learner in the future
						int userId = trainingContext.ExecutingUserId;
						// The ContainsKey check turns a user with no status entry into null, which
						// fails the check on the next line.
						DateTime? userStatusDate = trainingContext.UsersStatusDate.ContainsKey(userId) ? trainingContext.UsersStatusDate[userId] : (DateTime?)null;
						canExecute &= userStatusDate != null && (BookingContext as IExtendedCurriculumBookingContext).BookingDate != null && userStatusDate.Value.Date >= (BookingContext as IExtendedCurriculumBookingContext).BookingDate.Value.Date;
					}
					#endregion

					//find minimal start date for checking if future trainings exist later on 
					canExecute &= bookingAction == null || trainingContext.TrainingData.StartDate > minTrainingStartDate;

					// The end date of every training, bookable or not, becomes the new bar. A
					// training without an end date leaves the previous bar unchanged.
					if (trainingContext.TrainingData.EndDate != null)
						minTrainingStartDate = trainingContext.TrainingData.EndDate.Value;
				}

				return canExecute;
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			// CanExecute is evaluated again here, so the checks run against current data even if
			// the caller already asked.
			var execute = CanExecute;

			#region if we are not allowed to book this training, exit

			// A failed precondition returns before any transaction is opened, so nothing is
			// written.
			if (!execute)
			{
				log.ErrorFormat("Curriculum module restart booking failed for user={0}, modul={1}", BookingContext.UserId, BookingContext.ItemId);
				return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - restart preconditios not fulfilled.");
			}

			#endregion

			if (execute)
			{
				// Every early return inside this block disposes the scope without Complete, so
				// enlisted cancellations and bookings made for earlier trainings in the loop roll
				// back with the failing one.
				using (TransactionScope scope = new TransactionScope())
				{
					foreach (TrainingActionContext trainingContext in (BookingContext as CurriculumBookingContext).TrainingContexts)
					{
						// The flag is cleared on each context before any of its actions run.
						trainingContext.SkipNotification = false;
						#region check user training booked 
						// Cancellation is only considered when the learner already has a booking
						// on this training's title.
						if (BOTraining.IsUserBookedOnTrainingTitle(BookingContext.MandatorId, trainingContext.TrainingData.TrainingTitleId, BookingContext.UserId))
						{
							//cancel all future bookings automatically
							var userTrainingStatuses = BOTraining.GetUserTrainingStatusesInTheFuture(BookingContext.UserId);

							// If the learner's future statuses cannot be read, the restart aborts
							// instead of booking on top of unknown bookings.
							if (userTrainingStatuses.Failure)
								return Result.Fail<ItemBookingActionResult>("Cannot cancel booking of other training from the same training title.");

							// Selects bookings on the same title but on a different training whose
							// status is neither bookable nor cancelled. Statuses are compared with
							// the enum names as strings.
							var bookings = userTrainingStatuses.Value
								.Where(s => s.TrainingTitle_id == trainingContext.TrainingData.TrainingTitleId &&
										s.Training_id != trainingContext.ItemId &&
										s.StatusCode != BOTraining.BookingStatus.S20_BOOKABLE.ToString() &&
										s.StatusCode != BOTraining.BookingStatus.S60_CANCELLED.ToString())
								.ToList()
								;

							// The learner is loaded only when something must be cancelled; the
							// cancel context uses the learner as executing user and mandator
							// source.
							var executingUser = bookings.Any() ? AppUser.Get(BookingContext.UserId, false) : null;

							foreach (var userTrainingStatus in bookings)
							{
								// Loads the learner's status row on the other training, honouring
								// the mandator's multi-mandator training setting.
								var usersStatus = BOTraining.GetUsersForTrainingForValidation(userTrainingStatus.Training_id, new List<int>() { BookingContext.UserId }, executingUser.Mandator.TrainingsMultiMandator);

								if (usersStatus.Success)
								{
									// Rebuilds the other training's data from its basic database
									// row, because the cancel action needs its own context.
									var trainingDbInfo = BOTraining.GetTrainingBasic(executingUser.MandantId, userTrainingStatus.Training_id);
									var trainingData = new TrainingActionContextData
									{
										Title = trainingDbInfo["title"].ToString(),
										StartDate = CommonHelper.GetDate(trainingDbInfo["startDate"]),
										EndDate = CommonHelper.GetDate(trainingDbInfo["endDate"]),
										BufferBefore = CommonHelper.GetInt(trainingDbInfo["bufferBefore"]),
										BufferAfter = CommonHelper.GetInt(trainingDbInfo["bufferAfter"]),
										Location = trainingDbInfo["location"].ToString(),
										TrainingTitleId = CommonHelper.GetGuid(trainingDbInfo["trainingTitle_id"]),
										OrganizerId = CommonHelper.GetGuid(trainingDbInfo["organizer_id"])
									};

									// The learner's status rows are passed as a lazy data-table
									// factory, so they are converted only when the context asks
									// for them.
									var trainingActionContext = new TrainingActionContext(
										userTrainingStatus.Training_id,
										() => TrainingActionHelper.ConvertToDataTable(usersStatus.Value),
										executingUser.UserId,
										executingUser.LogonName,
										executingUser.MandantId,
										trainingData,
										userTrainingStatus.Training_id // set moduleId so TrainingActionContext knows that trainings are part of a module
                                        );

									// The cancellation runs as the learner cancelling their own
									// booking.
									var trainingAction = trainingActionContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_CANCEL_SELF_BOOKING);

									// A missing cancel action counts as a failure the same way as
									// a failed Execute, and either one aborts the whole restart.
									execute &= trainingAction != null && trainingAction.Execute().Success;

									if (!execute)
									{
										log.ErrorFormat("Extended curriculum booking failed because cancelling previously booked training failed for user={0}, training={1}, status={2}", BookingContext.UserId, userTrainingStatus.Training_id, userTrainingStatus.StatusCode);
										return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to cancel existing training booking.");
									}
								}
								else
								{
									// Failure to read the learner's status on the other training
									// also aborts, so no booking is made while an old one may
									// remain.
									log.ErrorFormat("Abort xt-c booking because getting user status for cancelling previously booked training event failed for user={0}, training={1}, status={2}", BookingContext.UserId, userTrainingStatus.Training_id, userTrainingStatus.StatusCode);
									return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to cancel existing training booking.");
								}
							}
						}
						#endregion

						#region book training

						// restart only applies to BOOKABLE state of learner training status
						if (trainingContext.SelectedUsers.Any(u => u.BookingStatus == BOTraining.BookingStatus.S20_BOOKABLE && u.UserId == BookingContext.UserId))
						{
							// new booking - start normal procedure
							var bookingAction = trainingContext.TrainingActionByActionType(BOTrainingAction.ActionType.USER_SELF_BOOKING);
							// A missing self-booking action or a failed booking aborts the restart
							// and rolls back the cancellations already made.
							execute &= bookingAction != null && bookingAction.Execute().Success;

							if (!execute)
							{
								log.ErrorFormat("Training booking failed for user={0}, training={1}", BookingContext.UserId, trainingContext.TrainingId);
								return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum booking - failing to book training.");
							}
						}
						#endregion
					}

					// Every failure path has already returned by this point, so the scope commits
					// all cancellations and bookings together.
					if (execute)
						scope.Complete();
				}
			}
			if (!execute)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute curriculum restart booking direct action.");
			}

			// The success result carries no extra data.
			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
