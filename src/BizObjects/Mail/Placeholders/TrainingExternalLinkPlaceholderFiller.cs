/*
 * Writes an HTML anchor for an external training link, passed in as constructor arguments, into
 * the webinar placeholder. The entry is empty when the link is null or whitespace. The link text
 * is the label, or the link itself when the label is blank, and both checks are computed once and
 * cached per instance.
 */
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.DataAccess;
using Veldabex.Web.UI;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for filling external training link
	/// </summary>
	[ComVisible(true), Serializable]
	public class TrainingExternalLinkPlaceholderFiller : IPlaceholderFiller
	{
		private readonly string _externalLink;
		private readonly string _externalLinkLabel;
		public List<string> PlaceholdersFilled => _placeholdersFilled;

		private readonly List<string> _placeholdersFilled = new List<string> { PlaceHolderKeys.Webinarlink};

		public TrainingExternalLinkPlaceholderFiller(string externalLink, string externalLinkLabel)
		{
			_externalLink = externalLink;
			_externalLinkLabel = externalLinkLabel;
		}

		/// <summary>
		/// Fills the placeholders.
		/// </summary>
		/// <param name="placeholderValues">The placeholder values.</param>
		/// <param name="recipient">The recipient.</param>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			placeholderValues[PlaceHolderKeys.Webinarlink] = GetExternalTrainingLink();

		}




		/// <summary>
		/// Cached after the first read; the source fields are readonly, so the cached result stays
		/// accurate.
		/// </summary>
		private bool HasExternalTrainingLink
		{
			get
			{
				if (!_hasExternalTrainingLink.HasValue)
				{
					_hasExternalTrainingLink = !string.IsNullOrWhiteSpace(_externalLink);
				}

				return _hasExternalTrainingLink.Value;
			}
		}
		private bool? _hasExternalTrainingLink;

		private bool HasExternalTrainingLinkLabel
		{
			get
			{
				if (!_hasExternalTrainingLinkLabel.HasValue)
				{
					_hasExternalTrainingLinkLabel = !string.IsNullOrWhiteSpace(_externalLinkLabel);
				}

				return _hasExternalTrainingLinkLabel.Value;
			}
		}
		private bool? _hasExternalTrainingLinkLabel;


		private string ExternalTrainingLink
		{
			get
			{
				if (!HasExternalTrainingLink)
				{
					return string.Empty;
				}

				return _externalLink;
			}
		}

		/// <summary>
		/// Example: link "L" with a null label gives "&lt;a href='L'&gt;L&lt;/a&gt;"; with label
		/// "Join" it gives "&lt;a href='L'&gt;Join&lt;/a&gt;".
		/// </summary>
		private string ExternalTrainingLinkLabel
		{
			get
			{
				if (!HasExternalTrainingLinkLabel)
				{
					return ExternalTrainingLink;
				}

				return _externalLinkLabel;
			}
		}

		/// <summary>
		/// Gets the external training link as an HTML anchor.
		/// </summary>
		private string GetExternalTrainingLink()
		{

			string externaltrainingLink = string.Empty;

			// Without a link no anchor is built, so a label alone never produces output.
			if (HasExternalTrainingLink)
			{
				externaltrainingLink = string.Format("<a href='{0}'>{1}</a>", ExternalTrainingLink, ExternalTrainingLinkLabel);
			}

			return externaltrainingLink;
		}
	}
}
