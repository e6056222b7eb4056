/*
 * Fills placeholder values for a recipient into the given dictionary. PlaceholdersFilled exposes
 * the filled placeholder names as strings.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	[ComVisible(true)]
	public interface IPlaceholderFiller
	{
		List<string> PlaceholdersFilled { get; }

		void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient);
	}
}
