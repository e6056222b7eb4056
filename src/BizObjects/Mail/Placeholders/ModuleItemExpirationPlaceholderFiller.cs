using System;
using System.Collections.Generic;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling module item expiration placeholders,
	/// using a module item expiration context containing the relevant information about the module
	/// that will/has expired.
	/// </summary>
	[ComVisible(true)]
	public class ModuleItemExpirationPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IModuleItemExpirationContext _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.ItemName,
			PlaceHolderKeys.ExpirationTimeDays,
			PlaceHolderKeys.ExpirationTimeWeeks,
			PlaceHolderKeys.OverrideDate,
			PlaceHolderKeys.DayBeforeOverrideDate
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class IModuleItemExpirationContext containing the data.
		/// </param>
		public ModuleItemExpirationPlaceholderFiller(IModuleItemExpirationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Only null is checked. All values are copied as they are, so the context must hold
			// them as ready-formatted strings.
			_context = context;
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
		/// using a predefined module item expiration context.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// ItemName is also written by ItemNamePlaceholderFiller. If both are initialised, the
			// one later in the filler list wins.
			placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemName;
			placeholderValues[PlaceHolderKeys.ExpirationTimeDays] = _context.ExpirationTimeDays;
			placeholderValues[PlaceHolderKeys.ExpirationTimeWeeks] = _context.ExpirationTimeWeeks;
			// Both dates come from the context. This filler does not compute the day before from
			// OverrideDate.
			placeholderValues[PlaceHolderKeys.OverrideDate] = _context.OverrideDate;
			placeholderValues[PlaceHolderKeys.DayBeforeOverrideDate] = _context.DayBeforeOverrideDate;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(ModuleItemExpirationPlaceholderFiller));
	}
}
