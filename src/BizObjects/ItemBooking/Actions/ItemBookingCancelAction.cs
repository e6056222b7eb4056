/*
 * Cancels an item booking by removing the user's direct assignment to the item and recording the
 * cancelled state as both a request and a booking status. Execute checks CanExecute first and
 * resolves the executing user's id from the context's logon. It then runs the three registrar
 * calls in one TransactionScope that commits only if each one succeeds.
 */
using System.Runtime.InteropServices;
using System.Transactions;
using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	/// <summary>
	/// Cancels the booking of an item: the item is no longer assigned to the user and the booking is recorded as cancelled.
	/// </summary>
	[ComVisible(true)]
	public class ItemBookingCancelAction : ItemBookingActionBase
	{
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// Uses a default ActionExecutingUser; the other constructor lets the caller pass one in.
		/// </summary>
		public ItemBookingCancelAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar)
			: base(bookingContext, registrar)
		{
			this._executingUser = new ActionExecutingUser();
		}

		public ItemBookingCancelAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar,
			IActionExecutingUser executingUser)
			: base(bookingContext, registrar)
		{
			this._executingUser = executingUser;
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.CANCEL; }
		}

		public override bool CanExecute
		{
			get
			{
				// Only a Booked, BookedWithApproval or Approved booking can be cancelled; any
				// other state makes Execute return a failed result without writing.
				BookingState state = BookingContext.State;
				bool canExecute = state == BookingState.Booked || state == BookingState.BookedWithApproval
					|| state == BookingState.Approved;
				return (canExecute);
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action cannot currently be executed (CanExecute == false)");
			}

			int executingUserId = _executingUser.UserId(BookingContext.ExecutingUserLogon);

			bool success;
			// Each call runs only if the previous one succeeded. Without Complete the scope rolls
			// back when disposed, so a failure part-way leaves no partial cancellation.
			using (TransactionScope scope = new TransactionScope())
			{
				success = Registrar.UnregisterDirectAssignment(BookingContext.UserId, BookingContext.ItemId);

				if (success)
					success = Registrar.RegisterUserItemRequest(BookingContext, BookingState.BookingCancelled, executingUserId);

				if (success)
					success = Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.BookingCancelled, executingUserId);

				if (success)
				{
					scope.Complete();
				}
			}

			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking cancel action.");
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
