/*
 * Writes the generic salutation and signature texts for the recipient's language into the
 * placeholder dictionary, overwriting any earlier values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for salutation and signature.
	/// </summary>
	[ComVisible(true)]
	public class SalutationSignaturePlaceholderFiller : IPlaceholderFiller
	{
		/// <summary>
		/// Resource function called as (languageId, key).
		/// </summary>
		private readonly Func<int, string, string> _resourceLookup;

		public List<string> PlaceholdersFilled => _placeholdersFilled;

		private readonly List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.Salutation,
			PlaceHolderKeys.Signature
		};

		public SalutationSignaturePlaceholderFiller(Func<int, string, string> resourceLookup)
		{
			if (resourceLookup == null)
			{
				throw new ArgumentNullException("resourceLookup");
			}

			_resourceLookup = resourceLookup;
		}

		/// <summary>
		/// Fills the placeholders.
		/// </summary>
		/// <param name="placeholderValues">The placeholder values.</param>
		/// <param name="recipient">The recipient.</param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// Uses the generic salutation key with no gender suffix, unlike the personalised
			// fillers.
			placeholderValues[PlaceHolderKeys.Salutation] =
				_resourceLookup(recipient.LanguageId, "General.MailTemplates.Salutation");

			// The signature comes from the same resource function and language as the salutation.
			placeholderValues[PlaceHolderKeys.Signature] =
				_resourceLookup(recipient.LanguageId, "General.MailTemplates.Signature");
		}
	}
}
