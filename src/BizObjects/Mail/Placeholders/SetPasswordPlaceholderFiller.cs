/*
 * Sets the set-password placeholder to an HTML anchor pointing at the context's reset URL, with
 * its caption localised through the context's resource function.
 */
using Veldabex.BizObjects.Mail.ContextData;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for {setpassword} placeholder
	/// </summary>
	[ComVisible(true)]
	public class SetPasswordPlaceholderFiller : IPlaceholderFiller
	{
		private readonly RegistrationMailContext _context;
		private readonly List<string> _placeholdersFilled = new List<string> { PlaceHolderKeys.SetPassword };

		public SetPasswordPlaceholderFiller(RegistrationMailContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			_context = context;
		}

		public List<string> PlaceholdersFilled => _placeholdersFilled;

		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// With a null or empty URL the key is left untouched, so it keeps any earlier value or
			// stays absent.
			if (!string.IsNullOrEmpty(_context.ResetPasswordUrl))
			{
				placeholderValues[PlaceHolderKeys.SetPassword] =
					$"<a href=\"{_context.ResetPasswordUrl}\">{_context.ResourceLookup(recipient.LanguageId, "AdminTool.General.Caption.User.ChangePassword")}</a>";
			}
		}
	}
}
