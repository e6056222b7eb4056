using System.Runtime.InteropServices;
using Veldabex.Core;

namespace Veldabex.BizObjects.ItemBooking
{
	/// <summary>
	/// An action on the booking of an item (request, approve, deny, ...).
	/// </summary>
	[ComVisible(true)]
	public interface IItemBookingActionBase
	{
		BOUserItemBookings.ActionType ActionType { get; }

		bool CanExecute { get; }

		Result<ItemBookingActionResult> Execute();
	}
}
