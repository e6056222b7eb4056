/*
 * Carries the ids, state and texts of one user's item booking, together with the mail recipients
 * for it. The item's mail recipient is fetched on first read and cached. The custom recipients
 * live in a single instance created with the context. Setters are protected so that subclasses can
 * overwrite the defaults this constructor fills in.
 */
using System;
using Veldabex.Core;
using Veldabex.BizObjects.Mail;
using Veldabex.Core.Enums;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	public class ItemBookingContext : IItemBookingContext
	{
		private MailRecipient _itemMailRecipient;
		private CustomMailRecipients _customRecipients = new CustomMailRecipients();

		public System.Guid ItemId { get; protected set; }
		public int UserId { get; protected set;  }
		public int MailLanguageId { get; protected set; }
		public System.Guid MandatorId { get; protected set; }
		public string Reason { get; protected set; }
		public string ExecutingUserLogon { get; protected set; }
		public int ExecutingUserId { get; protected set; }
		public BookingState State { get; protected set; }
		public string Expectations { get; protected set; }
		public BOTraining.OvernightOption OvernightOption { get; protected set; }

		public MailRecipient MailRecipient
		{
			get
			{
				// A failed lookup leaves the field null, so the next read queries BOItems again
				// instead of caching the failure.
				if (_itemMailRecipient == null)
				{
					Result<MailRecipient> mailRecipientResult = BOItems.GetItemMailRecipientData(this);
					if (mailRecipientResult.Success)
					{
						_itemMailRecipient = mailRecipientResult.Value;
					}
				}
				return _itemMailRecipient;
			}

			set
			{
				throw new NotImplementedException();
			}
		}

		public CustomMailRecipients CustomRecipients
		{
			get
			{
				// Returns the same instance on every read: the one created when the context was
				// constructed.
				return _customRecipients;
			}
		}

		public int? AlternateManagerId { get; protected set; }

		public ItemBookingContext(
			int userId,
			int mailLanguageId,
			Guid itemId,
			BookingState userBookingState,
			Guid mandatorId,
			int executingUserId,
			string executingUserLogon,
			string reason = "",
			int? alternateManagerId = null)
		{
			UserId = userId;
			MailLanguageId = mailLanguageId;
			ItemId = itemId;
			State = userBookingState;
			MandatorId = mandatorId;
			ExecutingUserId = executingUserId;
			ExecutingUserLogon = executingUserLogon;
			Reason = reason;
			AlternateManagerId = alternateManagerId;

			// These are fixed defaults; the training context overwrites both through the protected
			// setters.
			Expectations = string.Empty;
			OvernightOption = BOTraining.OvernightOption.NotSpecified;
		}
	}
}
