using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking
{
	/// <summary>
	/// Creates the booking context of an item and the booking actions on it.
	/// </summary>
	[ComVisible(true)]
	public interface IItemBookingActionFactory
	{
		IItemBookingContext CreateBookingContext(int userId, int userLanguageId, Guid itemId, BookingState state, Guid mandatorId,
			string reason, string expectations, BOTraining.OvernightOption overnightOption, Guid? organisationUnitId = null, int? alternateManagerId = null);

		IItemBookingActionBase CreateAction(IItemBookingContext bookingContext, BOUserItemBookings.ActionType actionType);
	}
}
