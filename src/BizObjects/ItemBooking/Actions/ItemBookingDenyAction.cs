/*
 * Denies a requested item booking that carries a reason. In one transaction it records Denied as
 * the request and as the booking status, timing those two calls, and logs the action through the
 * executing user with the elapsed milliseconds. After the commit it mails the learner, using the
 * training template for trainings and the item template for every other item type. Both
 * constructors take the item type that selects the template.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

using System.Transactions;
using System.Diagnostics;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public class ItemBookingDenyAction : ItemBookingActionBase
	{
		private readonly IActionExecutingUser _itemActionExecutingUser;
		private IMailSenderFactory<IItemActionContext> _itemActionMailManager;
		private readonly IMailSenderFactory<ITrainingActionContext> _trainingMailSenderFactory;
		/// <summary>
		/// Only ItemType.Training selects the training mail template. The injection constructor
		/// defaults to Unknown, which takes the item template.
		/// </summary>
		private readonly ItemType _itemType;

		public ItemBookingDenyAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar, ItemType itemType)
			: base(bookingContext, registrar)
		{

			this._itemActionExecutingUser = new ActionExecutingUser();
			this._itemActionMailManager = new ItemMailFactory();
			this._trainingMailSenderFactory = new TrainingMailFactory();
			_itemType = itemType;
		}

		public ItemBookingDenyAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar,
		IActionExecutingUser itemActionExecutingUser, IMailSenderFactory<IItemActionContext> itemActionMailManager,
		IMailSenderFactory<ITrainingActionContext> trainingActioMailManager, ItemType itemType = ItemType.Unknown)
			: base(bookingContext, registrar)
		{
			_itemActionExecutingUser = itemActionExecutingUser;
			_itemActionMailManager = itemActionMailManager;
			_trainingMailSenderFactory = trainingActioMailManager;
			_itemType = itemType;
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.DENY; }
		}

		public override bool CanExecute
		{
			get
			{
				BookingState state = BookingContext.State;

				// A reason is required, so a denial without one cannot run.
				bool canExecute = state == BookingState.Requested && !string.IsNullOrEmpty(BookingContext.Reason);
				return (canExecute);
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action cannot currently be executed: CanExecute == false");
			}

			int executingUserId = _itemActionExecutingUser.UserId(BookingContext.ExecutingUserLogon);
			// Guid.Empty means no action log entry was written.
			Guid actionId = Guid.Empty;

			bool success;

			using (TransactionScope scope = new TransactionScope())
			{
				// The stopwatch covers only the two register calls, and its elapsed milliseconds
				// go to LogAction.
				Stopwatch watch = Stopwatch.StartNew();
				success = Registrar.RegisterUserItemRequest(BookingContext, BookingState.Denied, executingUserId);

				if (success)
				{
					success = Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.Denied, executingUserId);
				}
				watch.Stop();

				if (success)
				{
					var executingUser = _itemActionExecutingUser.ExecutingUser(BookingContext.ExecutingUserLogon);
					if (executingUser != null)
					{
						actionId = executingUser.LogAction(EnumAction.ActDenyItemBookingRequest,
						String.Format("Booking request for item '{0}' by the user {1} is denied", BookingContext.ItemId, BookingContext.UserId),
						(int)watch.ElapsedMilliseconds,
						itemId: BookingContext.ItemId,
						userId: BookingContext.UserId);
					}

					// Succeeds when no executing user was found, which skips logging, or when
					// LogAction returned a non-empty id.
					success = executingUser == null || actionId != Guid.Empty;
				}

				if (success)
				{
					scope.Complete();
				}
			}


			if (success)
			{
				_itemActionExecutingUser.ActionMandator(BookingContext.MandatorId);
				IMailSender actionLearnerSender;

				if (_itemType == ItemType.Training)
				{
					// The booking context itself is used as the training context; the as-cast
					// yields null when it does not implement ITrainingActionContext.
					ITrainingActionContext trainingActionContext = BookingContext as ITrainingActionContext;
					actionLearnerSender = _trainingMailSenderFactory.GetMailSender("Learner.Trainings.Main.User.Command.REJECT", trainingActionContext);
				}
				else
				{
					// Other item types wrap the booking context in an ItemActionContext, which
					// copies its reason for the mail.
					var itemActionContext = new ItemActionContext(BookingContext);
					actionLearnerSender = _itemActionMailManager.GetMailSender("Learner.EducationCatalog.Main.User.Command.REJECT", itemActionContext);
				}

				// Without a recipient no mail is sent, and the denial still succeeds.
				var learnerRecipient = BookingContext.MailRecipient;
				if (learnerRecipient != null)
					actionLearnerSender.SendEmail(learnerRecipient, null, learnerRecipient.UserId);
			}

			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking deny action.");
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
