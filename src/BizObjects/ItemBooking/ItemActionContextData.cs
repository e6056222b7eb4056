/*
 * Serializable, COM-visible holder for an item action's titles, description, tag and item type,
 * which only this assembly can set.
 */
using System;
using Veldabex.Core;
using Veldabex.Core.Enums;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	[Serializable()]
	public class ItemActionContextData
	{
		public string Title { get; internal set; }
		public string TitleForLearners { get; internal set; }
		public string Description { get; internal set; }
		public string Tag { get; internal set; }
		public ItemType ItemType { get; internal set; }
	}
}
