using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// This fills only the URL placeholder, from the concrete RegistrationMailContext type rather
	/// than an interface.
	/// </summary>
	[ComVisible(true)]
	public class SendPasswordPlaceholderFiller : IPlaceholderFiller
	{
		private readonly RegistrationMailContext _context;

		/// <summary>
		/// The name of all placeholders that this can fill.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Url
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		/// <param name="context">
		/// An Context of class RegistrationMailContext containing the data.
		/// </param>
		public SendPasswordPlaceholderFiller(RegistrationMailContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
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
		/// using the registration mail context.
		/// </summary>
		/// <param name="placeholderValues">
		/// A dictionary containing the placeholders and
		/// their value to be filled.
		/// </param>
		/// <param name="recipient"></param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// The URL is copied as it is. A null or empty value leaves the placeholder unchanged
			// in the combiner.
			placeholderValues[PlaceHolderKeys.Url] = _context.Url;
		}
	}

}
