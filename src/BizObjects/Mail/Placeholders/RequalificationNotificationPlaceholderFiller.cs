using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling requalification notification placeholders,
	/// using a requalification notification context containing the relevant information about the requalification
	/// and the affected user.
	/// </summary>
	[ComVisible(true)]
	public class RequalificationNotificationPlaceholderFiller : IPlaceholderFiller
	{
		private readonly IRequalificationNotificationContext _context;
		private readonly IActionExecutingUser _executingUser;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.Firstname,
			PlaceHolderKeys.ItemName,
			PlaceHolderKeys.EducationTime,
			PlaceHolderKeys.Qualification,
			PlaceHolderKeys.RequalificationDate
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class IRequalificationNotificationContext containing the data.
		/// </param>
		public RequalificationNotificationPlaceholderFiller(IRequalificationNotificationContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			_context = context;
			_executingUser = new ActionExecutingUser();
		}

		/// <summary>
		/// A list of placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		/// <summary>
		/// Fill the placeholders with the actual values using a predefined requalification
		/// notification context.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Determine required data.
			var mandator = BOMandator.GetMandator(_context.MandatorId);

			// Names come from AffectedUserDetails, which the constructor does not check, so the
			// caller must set it.
			placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUserDetails.LastName;
			placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUserDetails.FirstName;
			placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemName;
			// The education time is turned into text by CommonHelper.GetDurationString with the
			// flag set to true.
			placeholderValues[PlaceHolderKeys.EducationTime] = CommonHelper.GetDurationString(_context.EducationTime, true);
			placeholderValues[PlaceHolderKeys.Qualification] = _context.Qualification;
			// Without a date the key is not written, so the combiner leaves the placeholder's
			// existing value in placeholderData.
			if (_context.RequalificationDate.HasValue)
			{
				// The format string is a mandator resource in the recipient's language, so the
				// same date can render differently per recipient.
				placeholderValues[PlaceHolderKeys.RequalificationDate] =
					_context.RequalificationDate.Value.ToString(mandator.ResourceString(recipient.LanguageId, "ShortDateFormatString"));
			}
		}
	}
}
