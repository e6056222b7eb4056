using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.ItemBooking.Actions;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling placeholders that contain information about the training and the rejection reason,
	/// using the specified context containing the training's view model and the rejection reason,
	/// and a specified action executing user.
	/// </summary>
	class ItemRejectPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IItemActionContext _context;
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		private readonly List<string> _placeholdersFilled = new List<string>
		{
			"reason",
			"itemType",
			"itemName"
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
		public ItemRejectPlaceholderFiller(IItemActionContext context, IActionExecutingUser executingUser)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Both are checked because ItemData is read for the title and the type in
			// FillPlaceholders.
			if (context.ItemData == null || context.ItemId == Guid.Empty)
			{
				throw new ArgumentException("The item view model or its ID were null in the context.", "context");
			}
			_context = context;
			// executingUser is needed for the type lookup in FillPlaceholders, so it must not be
			// null when filling.
			_executingUser = executingUser;
		}

		/// <summary>
		/// Fill the placeholders with the actual values
		/// using the item data and rejection reason of the context.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// If Reason is null or empty, the combiner leaves the reason placeholder as it already
			// was in placeholderData.
			placeholderValues["reason"] = _context.Reason;
			placeholderValues["itemName"] = _context.ItemData.Title;
			// The type name uses the same resource key pattern as the approval filler and is
			// looked up for the executing user.
			placeholderValues["itemType"] =
				ActionHelper.GetResourceString(
					"AdminTool.General.Lists.ItemType." + _context.ItemData.ItemType,
					_executingUser.UserResourceLookup(_context.ExecutingUserLogon));

		}
	}
}
