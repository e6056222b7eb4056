/*
 * Approves an item booking that is requested or was denied. In one transaction it records
 * BookedWithApproval as the request and as the booking status, then registers a direct assignment,
 * and each step runs only if the one before succeeded. After the commit it sets the action
 * mandator and mails the learner. The second constructor lets callers supply the executing-user
 * lookup and the mail factory.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;

using System.Transactions;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public class ItemBookingApproveAction : ItemBookingActionBase
	{
		private IMailSenderFactory<IItemActionContext> _itemActionMailManager;
		private readonly IActionExecutingUser _itemActionExecutingUser;


		/// <summary>
		/// Uses the concrete executing-user lookup and item mail factory.
		/// </summary>
		public ItemBookingApproveAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar)
			: base(bookingContext, registrar)
		{
			this._itemActionMailManager = new ItemMailFactory();
			this._itemActionExecutingUser = new ActionExecutingUser();
		}

		public ItemBookingApproveAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar, IActionExecutingUser actionExecutingUser, IMailSenderFactory<IItemActionContext> itemActionMailManager)
			: base(bookingContext, registrar)
		{
			_itemActionExecutingUser = actionExecutingUser;
			_itemActionMailManager = itemActionMailManager;
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.APPROVE; }
		}

		public override bool CanExecute
		{
			get
			{
				BookingState state = BookingContext.State;
				// A denied booking can also be approved, not only a requested one.
				bool canExecute = state == BookingState.Requested || state == BookingState.Denied;
				return (canExecute);
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action cannot currently be executed (CanExecute == false)");
			}

			// The registrar records the executing user resolved from the logon, not the learner.
			int executingUserId = _itemActionExecutingUser.UserId(BookingContext.ExecutingUserLogon);

			bool success;
			// The first failing step skips the rest and skips Complete, so earlier writes in the
			// scope roll back.
			using (TransactionScope scope = new TransactionScope())
			{
				success = Registrar.RegisterUserItemRequest(BookingContext, BookingState.BookedWithApproval, executingUserId);

				if (success)
				{
					success = Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.BookedWithApproval, executingUserId);
				}

				if (success)
				{
					success = Registrar.RegisterDirectAssignment(BookingContext);
				}

				if (success)
				{
					scope.Complete();
				}
			}

			if (success)
			{
				// The mandator is set before the mail sender is built.
				_itemActionExecutingUser.ActionMandator(BookingContext.MandatorId);

				// inform user about booking state change
				var actionContext = new ItemActionContext(BookingContext);
				var actionLearnerSender = _itemActionMailManager.GetMailSender("Learner.EduCatalog.Main.Admin.Command.APPROVE", actionContext);
				// With no recipient no mail is sent, but the approval still reports success.
				var learnerRecipient = BookingContext.MailRecipient;
				if (learnerRecipient != null)
					actionLearnerSender.SendEmail(learnerRecipient, null, learnerRecipient.UserId);
			}


			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking approve action.");
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
