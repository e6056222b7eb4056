/*
 * Writes salutation, signature, user name and admin name and login entries for one mail recipient
 * into a shared placeholder dictionary, looking texts up in the recipient's language through an
 * injected resource function. Two constructor flags decide whether the salutation is
 * gender-specific or generic, and whether Firstname and Lastname are written at all. User,
 * Firstname and Lastname keep values an earlier filler already put in the dictionary, while
 * salutation, signature and the admin entries are overwritten on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for personalised data.
	/// </summary>
	[ComVisible(true)]
	public class PersonalisedDataPlaceholderFiller : IPlaceholderFiller
	{
		/// <summary>
		/// Called as (languageId, resourceKey) and expected to return the localised text; the
		/// constructor rejects null.
		/// </summary>
		private readonly Func<int, string, string> _resourceLookup;
		private readonly bool _forceGenderSalutation;
		private readonly bool _forceOverridingPersonalizedData;

		public List<string> PlaceholdersFilled => _placeholdersFilled;

		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Salutation,
			PlaceHolderKeys.Signature,
			PlaceHolderKeys.User,
			PlaceHolderKeys.Firstname,
			PlaceHolderKeys.Lastname,
			PlaceHolderKeys.AdminFirstname,
			PlaceHolderKeys.AdminLastname,
			PlaceHolderKeys.AdminLogin
		};

		/// <summary>
		/// The first optional flag is stored as _forceGenderSalutation and the second as
		/// _forceOverridingPersonalizedData; both default to true.
		/// </summary>
		public PersonalisedDataPlaceholderFiller(Func<int, string, string> resourceLookup,
			bool affectedUserOverridesSameData = true, bool overridesBlanks = true
		) {
			if (resourceLookup == null)
			{
				throw new ArgumentNullException(nameof(resourceLookup));
			}

			_forceGenderSalutation = affectedUserOverridesSameData;
			_resourceLookup = resourceLookup;
			_forceOverridingPersonalizedData = overridesBlanks;
		}

		private Func<string, string> GetLangSpecificResourceLookup(int languageId)
		{
			return key => _resourceLookup.Invoke(languageId, key);
		}

		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			var langSpecificResourceLookup = GetLangSpecificResourceLookup(recipient.LanguageId);
			// Fallback text used for every name or login that is null or empty.
			string unknown = langSpecificResourceLookup("AdminTool.General.Unknown");

			if (_forceGenderSalutation)
			{
				// The key ends with the recipient's Gender, so each gender value needs its own
				// resource entry.
				placeholderValues[PlaceHolderKeys.Salutation] =
					langSpecificResourceLookup($"General.MailTemplates.Salutation.{recipient.Gender}");
			}else
			{
				placeholderValues[PlaceHolderKeys.Salutation] =
					_resourceLookup(recipient.LanguageId, "General.MailTemplates.Salutation");
			}
			
			placeholderValues[PlaceHolderKeys.Signature] = langSpecificResourceLookup("General.MailTemplates.Signature");

			if (!placeholderValues.ContainsKey(PlaceHolderKeys.User))
			{
				// Both names must be present; FirstName "Ann" with an empty LastName yields the
				// unknown text, not "Ann".
				if (!string.IsNullOrEmpty(recipient.FirstName) && !string.IsNullOrEmpty(recipient.LastName))
				{
					placeholderValues[PlaceHolderKeys.User] = $"{recipient.FirstName} {recipient.LastName}";
				}
				else
				{
					placeholderValues[PlaceHolderKeys.User] = unknown;
				}
			}

			// Only the Lastname key is checked, but both Firstname and Lastname are written when
			// it is absent.
			if (_forceOverridingPersonalizedData && !placeholderValues.ContainsKey(PlaceHolderKeys.Lastname))
			{
				placeholderValues[PlaceHolderKeys.Firstname] =
					!string.IsNullOrEmpty(recipient.FirstName) ? recipient.FirstName : unknown;
				placeholderValues[PlaceHolderKeys.Lastname] =
					!string.IsNullOrEmpty(recipient.LastName) ? recipient.LastName : unknown;
			}

			// Admin entries ignore existing values and are always rewritten from the recipient.
			placeholderValues[PlaceHolderKeys.AdminFirstname] =
				!string.IsNullOrEmpty(recipient.FirstName) ? recipient.FirstName : unknown;
			placeholderValues[PlaceHolderKeys.AdminLastname] =
				!string.IsNullOrEmpty(recipient.LastName) ? recipient.LastName : unknown;
			placeholderValues[PlaceHolderKeys.AdminLogin] =
				!string.IsNullOrEmpty(recipient.Logon) ? recipient.Logon : unknown;
		}
	}
}
