/*
 * Serializable, COM-visible holder for a title and description, both freely settable.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	[Serializable()]
	public class ItemBookingActionResult
	{
		public string Title { get; set; }
		public string Description { get; set; }
	}
}
