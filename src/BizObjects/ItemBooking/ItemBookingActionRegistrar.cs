/*
 * Saves booking changes by passing a context's user, item, reason, expectations and overnight
 * option to static business-object save calls, and returns their success flag unchanged.
 */
using System;
using Veldabex.Core;
using Veldabex.Core.Enums;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	[Serializable()]
	public class ItemBookingActionRegistrar : IItemBookingActionRegistrar
	{
		/// <summary>
		/// Request and status registration differ only in which save method they call;
		/// currentUserId is passed on as the last argument.
		/// </summary>
		public bool RegisterUserItemRequest(IItemBookingContext context, BookingState newState, int currentUserId)
		{
			return BOUserItemBookings.SaveUserItemRequest(context.UserId, context.ItemId, newState, context.Reason, context.Expectations, context.OvernightOption, currentUserId);
		}

		public bool RegisterUserItemBookingStatus(IItemBookingContext context, BookingState newState, int currentUserId)
		{
			return BOUserItemBookings.SaveUserItemBookingStatus(context.UserId, context.ItemId, newState, context.Reason, context.Expectations, context.OvernightOption, currentUserId);
		}

		public bool RegisterDirectAssignment(IItemBookingContext context)
		{
			return BOUserItemAssignment.CreateDirectAssignment(context.UserId, context.ItemId);
		}

		/// <summary>
		/// Takes raw ids rather than a context, so a direct assignment can be removed without
		/// building a booking context.
		/// </summary>
		public bool UnregisterDirectAssignment(int userId, Guid itemId)
		{
			return BOUserItemAssignment.DeleteDirectAssignment(userId, itemId);
		}
	}
}
