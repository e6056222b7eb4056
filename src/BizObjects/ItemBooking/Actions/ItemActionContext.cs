/*
 * Holds the data that item mail senders read about one booking: item, mandator, learner, executing
 * user, expectations, reason, alternate manager and an optional send date. It can be built from
 * raw values, from a booking context, or from an app user acting for themselves. Item data and
 * mandator are loaded from the database on first read and cached for the life of the instance, and
 * ResourceLookup resolves text through the cached mandator.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public class ItemActionContext : IItemActionContext, ICoordinatedMailContext
	{
		/// <summary>
		/// Reason keeps its empty-string default with this constructor.
		/// </summary>
		public ItemActionContext(Guid itemId, Guid mandatorId, int userId, int userLanguageId, int executingUserId, string executingUserLogon, string expectations, DateTime? dateToSend = null, int? alternateManagerId = null)
		{
			ItemId = itemId;
			MandatorId = mandatorId;
			UserId = userId;
			MailLanguageId = userLanguageId;
			Expectations = expectations;
			ExecutingUserId = executingUserId;
			ExecutingUserLogon = executingUserLogon;
			_dateToSend = dateToSend;
			AlternateManagerId = alternateManagerId;
		}

		/// <summary>
		/// This is the only constructor that copies the booking context's Reason.
		/// </summary>
		public ItemActionContext(IItemBookingContext context, DateTime? dateToSend = null)
		{
			ItemId = context.ItemId;
			MandatorId = context.MandatorId;
			UserId = context.UserId;
			MailLanguageId = context.MailLanguageId;
			Expectations = context.Expectations;
			ExecutingUserId = context.ExecutingUserId;
			ExecutingUserLogon = context.ExecutingUserLogon;
			AlternateManagerId = context.AlternateManagerId;
			_reason = context.Reason;
			_dateToSend = dateToSend;
		}

		/// <summary>
		/// The app user is both the affected learner and the executing user, and AlternateManagerId
		/// stays null.
		/// </summary>
		public ItemActionContext(Guid itemId, IAppUser appUser, string expectations, DateTime? dateToSend = null)
		{
			ItemId = itemId;
			MandatorId = appUser.MandantId;
			UserId = appUser.UserId;
			MailLanguageId = appUser.LanguageId;
			Expectations = expectations;
			ExecutingUserId = appUser.UserId;
			ExecutingUserLogon = appUser.LogonName;
			_dateToSend = dateToSend;
		}

		public int UserId { get; private set; }
		public int MailLanguageId { get; private set; }
		public string ExecutingUserLogon { get; set; }
		public int ExecutingUserId { get; set; }

		public string Expectations { get; set; }

		private ItemActionContextData _itemData;
		public ItemActionContextData ItemData
		{
			get
			{
				// The item row is read once. If GetItemData returns null, the property returns
				// null and the query repeats on the next read.
				if (_itemData == null)
				{
					var info = BOItems.GetItemData(ItemId);
					if (info != null)
					{
						_itemData = new ItemActionContextData();
						_itemData.Title = info["title"].ToString();
						// Optional columns stay null on the data object when the database value is
						// null.
						if (!info.IsNull("titleForLearners"))
							_itemData.TitleForLearners = info["titleForLearners"].ToString();
						if (!info.IsNull("tag"))
							_itemData.Tag = info["tag"].ToString();
						// The itemType_id column is cast directly to the ItemType enum.
						_itemData.ItemType = (ItemType) info["itemType_id"];
					}
				}
				return _itemData;
			}
			private set
			{
				_itemData = value;
			}
		}

		public Guid ItemId { get; private set; }
		public Guid MandatorId { get; private set; }

		public UserBasicDetails AffectedUserDetails { get; set; }

		/// <summary>
		/// Starts as an empty string, so Reason is never null unless a caller assigns null.
		/// </summary>
		private string _reason = string.Empty;
		public string Reason
		{
			get
			{
				return _reason;
			}
			set
			{
				_reason = value;
			}
		}

		public string UrlRoot { get; set; }
		public string NotificationUserList { get; set; }

		private Mandator _mandator;
		public Mandator Mandator
		{
			get
			{
				// Fetched once per instance by MandatorId and reused by ResourceLookup.
				if (_mandator == null)
					_mandator = BizObjects.BOMandator.GetMandator(MandatorId);

				return _mandator;
			}
		}

		/// <summary>
		/// Set only by the constructors; there is no setter.
		/// </summary>
		private DateTime? _dateToSend;
		public DateTime? DateToSend
		{
			get
			{
				return _dateToSend;
			}
		}

		/// <summary>
		/// The first call triggers the mandator load.
		/// </summary>
		public string ResourceLookup(int languageId, string resourceKey)
		{
			return this.Mandator.ResourceString(languageId, resourceKey);
		}

		public int? AlternateManagerId { get; set; }
	}
}
