/*
 * Removes an item booking that is approved, denied or cancelled. In one transaction it records
 * Removed as the request and then as the booking status, and the status is written only if the
 * request succeeded. No mail is sent.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.Enums;

using System.Transactions;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public class ItemBookingRemoveAction : ItemBookingActionBase
	{
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// Uses the concrete executing-user lookup.
		/// </summary>
		public ItemBookingRemoveAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar) :
		base(bookingContext, registrar)
		{
			this._executingUser = new ActionExecutingUser();
		}

		/// <summary>
		/// Lets callers supply the lookup that turns the executing logon into a user id.
		/// </summary>
		public ItemBookingRemoveAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar,
		IActionExecutingUser executingUser)
			: base(bookingContext, registrar)
		{
			this._executingUser = executingUser;
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.REMOVE; }
		}

		public override bool CanExecute
		{
			get
			{
				BookingState state = BookingContext.State;
				// Only approved, denied or cancelled bookings can be removed; requested or booked
				// ones cannot.
				bool canExecute = state == BookingState.Approved || state == BookingState.Denied
					|| state == BookingState.BookingCancelled;
				return (canExecute);
			}
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action cannot currently be exected (CanExecute == false)");
			}

			int executingUserId = _executingUser.UserId(BookingContext.ExecutingUserLogon);

			bool success;
			// If either write fails, Complete is skipped and the request write rolls back.
			using (TransactionScope scope = new TransactionScope())
			{
				success = Registrar.RegisterUserItemRequest(BookingContext, BookingState.Removed, executingUserId);

				if (success)
					success = Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.Removed, executingUserId);

				if (success)
				{
					scope.Complete();
				}
			}

			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking remove action.");
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
