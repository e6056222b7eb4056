using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ItemBooking.Context
{
	/// <summary>
	/// The booking context of an extended curriculum module, whose booking books its trainings too.
	/// </summary>
	[ComVisible(true)]
	public interface IExtendedCurriculumBookingContext : IItemBookingContext
	{
		/// <summary>
		/// The date the booking (or restart) of the module is made for; null if none was selected.
		/// </summary>
		DateTime? BookingDate { get; }
	}
}
