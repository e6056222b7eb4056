using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking
{
	/// <summary>
	/// Records the outcome of item booking actions: booking requests, booking states and direct assignments.
	/// </summary>
	[ComVisible(true)]
	public interface IItemBookingActionRegistrar
	{
		bool RegisterUserItemRequest(IItemBookingContext context, BookingState newState, int currentUserId);

		bool RegisterUserItemBookingStatus(IItemBookingContext context, BookingState newState, int currentUserId);

		bool RegisterDirectAssignment(IItemBookingContext context);

		bool UnregisterDirectAssignment(int userId, Guid itemId);
	}
}
