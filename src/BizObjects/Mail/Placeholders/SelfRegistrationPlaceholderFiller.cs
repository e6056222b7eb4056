/*
 * Copies a self-registration context into the placeholder dictionary: the reason, user key, login
 * link, the user's names and postal address. The recipient argument is not used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Selfregistration placeholder filler.
	/// </summary>
	[ComVisible(true)]
	public class SelfRegistrationPlaceholderFiller : IPlaceholderFiller
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SelfRegistrationPlaceholderFiller));
		private readonly ISelfRegistrationContext _context;
		/// <summary>
		/// Ten keys, matching the ten entries FillPlaceholders writes.
		/// </summary>
		private readonly List<string> _placeholdersFilled = new List<string> { 
			PlaceHolderKeys.Reason, 
			PlaceHolderKeys.User, 
			PlaceHolderKeys.LoginLink, 
			PlaceHolderKeys.UserFirstname, 
			PlaceHolderKeys.UserLastname, 
			PlaceHolderKeys.StreetName, 
			PlaceHolderKeys.StreetNumber, 
			PlaceHolderKeys.ZipCode, 
			PlaceHolderKeys.Town, 
			PlaceHolderKeys.ActivationLink
		};

		public SelfRegistrationPlaceholderFiller(ISelfRegistrationContext context)
		{
			// A missing address is reported as a null context too, since FillPlaceholders
			// dereferences UserAddress for four entries.
			if (context == null || context.UserAddress == null)
			{
				throw new ArgumentNullException("context");
			}

			_context = context;

		}

		public List<string> PlaceholdersFilled => _placeholdersFilled;

		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Values are copied as they are, so null context values become null dictionary entries
			// and replace earlier ones.
			placeholderValues[PlaceHolderKeys.Reason] = _context.RegistrationReason;
			placeholderValues[PlaceHolderKeys.User] = _context.UserKey;
			placeholderValues[PlaceHolderKeys.LoginLink] = _context.LoginLink;
			placeholderValues[PlaceHolderKeys.UserFirstname] = _context.UserFirstName;
			placeholderValues[PlaceHolderKeys.UserLastname] = _context.UserLastName;
			placeholderValues[PlaceHolderKeys.StreetName] = _context.UserAddress.StreetName;
			placeholderValues[PlaceHolderKeys.StreetNumber] = _context.UserAddress.StreetNumber;
			placeholderValues[PlaceHolderKeys.ZipCode] = _context.UserAddress.ZipCode;
			placeholderValues[PlaceHolderKeys.Town] = _context.UserAddress.Town;
			// The activation link entry receives the same LoginLink value as the login link entry.
			placeholderValues[PlaceHolderKeys.ActivationLink] = _context.LoginLink;
		}
	}
}
