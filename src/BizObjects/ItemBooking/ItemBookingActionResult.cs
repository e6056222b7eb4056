using System;
using Veldabex.Core.Ext;
using System.Runtime.InteropServices;
using Veldabex.Localization;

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
