using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking
{
	/// <summary>
	/// The booking of an item by a user that an item booking action works on.
	/// </summary>
	[ComVisible(true)]
	public interface IItemBookingContext
	{
		Guid ItemId { get; }
		int UserId { get; }
		int MailLanguageId { get; }
		Guid MandatorId { get; }
		string Reason { get; }
		string ExecutingUserLogon { get; }
		int ExecutingUserId { get; }
		BookingState State { get; }
		string Expectations { get; }
		BOTraining.OvernightOption OvernightOption { get; }
		MailRecipient MailRecipient { get; }
		int? AlternateManagerId { get; }
	}
}
