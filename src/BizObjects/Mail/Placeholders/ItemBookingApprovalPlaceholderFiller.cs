using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.ItemBooking.Actions;
using log4net;
using Veldabex.BizObjects.Mail.ContextData;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling placeholders that contain information about the training and the affected user,
	/// using the specified context containing the training and the affected users' view model,
	/// and a specified action executing user.
	/// </summary>
	[ComVisible(true)]
	public class ItemBookingApprovalPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IItemActionContext _context;
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			"itemName",
			"itemType",
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class ItemActionContext containing the data.
		/// </param>
		/// <param name="executingUser">
		/// The action executing user containing CWManager-specific rights, which can be used to look
		/// up resources etc.
		/// </param>
		public ItemBookingApprovalPlaceholderFiller(IItemActionContext context, IActionExecutingUser executingUser)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Only the ID is checked. ItemData is read in FillPlaceholders and must also be set by
			// the caller.
			if (context.ItemId == Guid.Empty)
			{
				throw new ArgumentException("The training view model or its ID were null in the context.", "context");
			}
			_context = context;
			// executingUser is dereferenced in FillPlaceholders to look up resources, so it must
			// not be null when filling.
			_executingUser = executingUser;
		}

		/// <summary>
		/// A list of placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		/// <summary>
		/// Fill the placeholders with the actual values
		/// using the item data of the context.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// The literal keys must match the spelling in the template placeholder list exactly.
			// The combiner copies results by a case-sensitive key lookup.
			placeholderValues["itemName"] = _context.ItemData.Title;
			// The type is localised through a key built from it, e.g. type Course gives
			// "AdminTool.General.Lists.ItemType.Course". The lookup uses the executing user's
			// resources, not the recipient's.
			placeholderValues["itemType"] =
				ActionHelper.GetResourceString(
					"AdminTool.General.Lists.ItemType." + _context.ItemData.ItemType,
					_executingUser.UserResourceLookup(_context.ExecutingUserLogon));
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ItemBookingApprovalPlaceholderFiller));
	}
}
