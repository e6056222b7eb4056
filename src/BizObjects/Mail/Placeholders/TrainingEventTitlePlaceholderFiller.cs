/*
 * Writes a fixed training event title into the seminar placeholder, ignoring the recipient.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// Placeholder filler for {seminar} placeholder
	/// </summary>
	[ComVisible(true)]
	public class TrainingEventTitlePlaceholderFiller : IPlaceholderFiller
	{
		private readonly string _trainingEventTitle;

		/// <summary>
		/// A new list is built on every read, so callers that change it do not affect later reads.
		/// </summary>
		public List<string> PlaceholdersFilled => new List<string> { PlaceHolderKeys.Seminar };

		public TrainingEventTitlePlaceholderFiller(string trainingEventTitle)
		{
			_trainingEventTitle = trainingEventTitle;
		}

		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			placeholderValues[PlaceHolderKeys.Seminar] = _trainingEventTitle;
		}
	}
}
