using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	/// <summary>
	/// Mail context of an action on the booking of an item.
	/// </summary>
	[ComVisible(true)]
	public interface IItemActionContext : ICoordinatedMailContext
	{
		Guid ItemId { get; }

		ItemActionContextData ItemData { get; }

		string Reason { get; }

		string ExecutingUserLogon { get; }

		int? AlternateManagerId { get; }

		string ResourceLookup(int languageId, string resourceKey);
	}
}
