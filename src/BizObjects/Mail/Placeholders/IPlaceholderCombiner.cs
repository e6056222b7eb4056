/*
 * Combines subject and body templates with placeholder data for a recipient. Both methods take the
 * template's full placeholder list and return nothing. The personalised variant also accepts an
 * optional forced placeholder dictionary, which is null by default.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	[ComVisible(true)]
	public interface IPlaceholderCombiner
	{
		void CombineMessageAndPlaceholders(string messageSubjectTemplate, string messageBodyTemplate, List<string> allTemplatePlaceholders,
			Dictionary<string, string> placeholderData, MailRecipient recipient);

		void CombineMessageAndPersonalisedPlaceholders(string messageSubjectTemplate, string messageBodyTemplate, List<string> allTemplatePlaceholders,
			Dictionary<string, string> placeholderData, MailRecipient recipient, Dictionary<string, string> forcedPlaceholderDictionary = null);
	}
}
