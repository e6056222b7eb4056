/*
 * Records a user's request to book an item, then sends a notification mail. Execute checks
 * CanExecute and resolves the executing user's id. It writes the Requested state as a request and
 * as a booking status inside one TransactionScope that commits only when both writes succeed. Only
 * after the commit does it pick a mail sender, training or general, and send the notification;
 * mail errors are logged and never turn the result into a failure.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Transactions;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	/// <summary>
	/// A user requests the booking of an item; the request waits for approval (or denial).
	/// </summary>
	[ComVisible(true)]
	public class ItemBookingRequestAction : ItemBookingActionBase
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IActionExecutingUser _itemActionExecutingUser;
		private readonly IMailSenderFactory<IItemActionContext> _itemActionMailManager;
		private readonly IMailSenderFactory<ITrainingActionContext> _trainingMailSenderFactory;
		private readonly ItemType _itemType;

		/// <summary>
		/// Creates the default executing-user lookup and both mail factories; the item type decides
		/// later which factory is used.
		/// </summary>
		public ItemBookingRequestAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar, ItemType itemType)
			: base(bookingContext, registrar)
		{
			this._itemActionExecutingUser = new ActionExecutingUser();
			this._itemActionMailManager = new ItemMailFactory();
			this._trainingMailSenderFactory = new TrainingMailFactory();
			_itemType = itemType;
		}

		/// <summary>
		/// Takes the collaborators from the caller; itemType defaults to Unknown, which always
		/// leads to the general, non-training mail.
		/// </summary>
		public ItemBookingRequestAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar,
			IActionExecutingUser itemActionExecutingUser, IMailSenderFactory<IItemActionContext> itemActionMailManager,
			IMailSenderFactory<ITrainingActionContext> trainingActionMailManager, ItemType itemType = ItemType.Unknown)
			: base(bookingContext, registrar)
		{
			_itemActionExecutingUser = itemActionExecutingUser;
			_itemActionMailManager = itemActionMailManager;
			_trainingMailSenderFactory = trainingActionMailManager;
			_itemType = itemType;
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.REQUEST; }
		}

		/// <summary>
		/// A booking can be requested while there is no request or booking that is still valid.
		/// </summary>
		public override bool CanExecute
		{
			get
			{
				BookingState state = BookingContext.State;
				// Any other state, such as Requested or Booked, makes Execute fail before anything
				// is written.
				bool canExecute = state == BookingState.None || state == BookingState.Removed || state == BookingState.BookingCancelled;
				return (canExecute);
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action cannot currently be executed (CanExecute == false)");
			}

			int executingUserId = _itemActionExecutingUser.UserId(BookingContext.ExecutingUserLogon);

			bool success;
			// Without Complete the scope rolls back when disposed, so a failed status write also
			// discards the request written before it.
			using (TransactionScope scope = new TransactionScope())
			{
				success = Registrar.RegisterUserItemRequest(BookingContext, BookingState.Requested, executingUserId);

				if (success)
				{
					success = Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.Requested, executingUserId);
				}

				if (success)
				{
					scope.Complete();
				}
			}

			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking request action.");
			}

			try
			{
				_itemActionExecutingUser.ActionMandator(BookingContext.MandatorId);

				// inform the responsible persons about the request
				IMailSender adminNotificationSender;
				// The training mail needs the booking context itself to be an
				// ITrainingActionContext. If the type is Training but the context is not one, the
				// general mail with the NoSeminars key is sent instead.
				if (_itemType == ItemType.Training && BookingContext is ITrainingActionContext trainingActionContext)
				{
					adminNotificationSender = _trainingMailSenderFactory.GetMailSender("Learner.EduCatalog.Main.User.Command.REQUEST.AdminNotification", trainingActionContext);
				}
				else
				{
					var itemActionContext = new ItemActionContext(BookingContext);
					adminNotificationSender = _itemActionMailManager.GetMailSender("Learner.EduCatalog.Main.User.Command.REQUEST.AdminNotification.NoSeminars", itemActionContext);
				}

				// With no recipient on the context no mail is sent; the recipient's own UserId is
				// passed along with the send.
				var learnerRecipient = BookingContext.MailRecipient;
				if (learnerRecipient != null)
					adminNotificationSender.SendEmail(learnerRecipient, null, learnerRecipient.UserId);
			}
			catch (Exception ex)
			{
				// The booking is already committed here, so a mail error is only logged, with its
				// message and no stack trace, and the action still returns Ok.
				_log.Error("Error occured while trying to send the booking request notification in ItemBookingRequestAction class.\n" + ex.Message);
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
