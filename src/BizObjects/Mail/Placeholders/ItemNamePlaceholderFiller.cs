using System;
using System.Collections.Generic;
using log4net;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling the name of an item,
	/// using a supplied item name.
	/// </summary>
	[ComVisible(true)]
	public class ItemNamePlaceholderFiller : IPlaceholderFiller
	{
		private readonly string _itemName;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.ItemName
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="itemName">
		/// The item's (or your own) name.
		/// </param>
		public ItemNamePlaceholderFiller(string itemName)
		{
			// Empty is rejected as well as null, so this filler never supplies a value that the
			// combiner would skip.
			if (String.IsNullOrEmpty(itemName))
			{
				throw new ArgumentException("'itemName' cannot be null or empty.", "itemName");
			}
			_itemName = itemName;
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
		/// using a supplied item name.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Other fillers also write ItemName. When several run, the last one in the filler list
			// wins.
			placeholderValues[PlaceHolderKeys.ItemName] = _itemName;
		}
	}
}
