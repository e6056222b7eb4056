/*
 * Fills salutation, signature, user, name and admin entries for one mail recipient, taking the
 * user entry from the recipient's logon and always using the gender-specific salutation. Texts
 * come from an injected (languageId, key) resource function bound to the recipient's language.
 * User, Firstname and Lastname keep values already in the dictionary; the other entries are
 * overwritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for personalized logon data
	/// </summary>
	[ComVisible(true)]
	public class PersonalizedLogonDataPlaceholderFiller : IPlaceholderFiller
	{
		private readonly Func<int, string, string> _resourceLookup;

		public List<string> PlaceholdersFilled => _placeholdersFilled;

		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Salutation,
			PlaceHolderKeys.User,
			PlaceHolderKeys.Firstname,
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.AdminFirstname,
			PlaceHolderKeys.AdminLastname,
			PlaceHolderKeys.AdminLogin
		};

		public PersonalizedLogonDataPlaceholderFiller(Func<int, string, string> resourceLookup)
		{
			if (resourceLookup == null)
			{
				throw new ArgumentNullException(nameof(resourceLookup));
			}

			_resourceLookup = resourceLookup;
		}

		private Func<string, string> GetLangSpecificResourceLookup(int languageId)
		{
			// Binds the language id so later lookups pass only the resource key.
			return key => _resourceLookup.Invoke(languageId, key);
		}

		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			var langSpecificResourceLookup = GetLangSpecificResourceLookup(recipient.LanguageId);
			// Shown for any missing name or logon, in the recipient's language.
			string unknown = langSpecificResourceLookup("AdminTool.General.Unknown");

			placeholderValues[PlaceHolderKeys.Salutation] =
				langSpecificResourceLookup($"General.MailTemplates.Salutation.{recipient.Gender}");

			placeholderValues[PlaceHolderKeys.Signature] = langSpecificResourceLookup("General.MailTemplates.Signature");

			// Keeps a user value set by an earlier filler; otherwise uses the logon, or the
			// unknown text when the logon is null or empty.
			if (!placeholderValues.ContainsKey(PlaceHolderKeys.User))
			{
				if (!string.IsNullOrEmpty(recipient.Logon))
				{
					placeholderValues[PlaceHolderKeys.User] = recipient.Logon;
				}
				else
				{
					placeholderValues[PlaceHolderKeys.User] = unknown;
				}
			}

			// Presence of Lastname alone decides; when it is missing both name entries are
			// written.
			if (!placeholderValues.ContainsKey(PlaceHolderKeys.Lastname))
			{
				placeholderValues[PlaceHolderKeys.Firstname] =
					!string.IsNullOrEmpty(recipient.FirstName) ? recipient.FirstName : unknown;
				placeholderValues[PlaceHolderKeys.Lastname] =
					!string.IsNullOrEmpty(recipient.LastName) ? recipient.LastName : unknown;
			}

			placeholderValues[PlaceHolderKeys.AdminFirstname] =
				!string.IsNullOrEmpty(recipient.FirstName) ? recipient.FirstName : unknown;
			placeholderValues[PlaceHolderKeys.AdminLastname] =
				!string.IsNullOrEmpty(recipient.LastName) ? recipient.LastName : unknown;
			placeholderValues[PlaceHolderKeys.AdminLogin] =
				!string.IsNullOrEmpty(recipient.Logon) ? recipient.Logon : unknown;
		}
	}
}
