/*
 * Asks for text entries by key for one mandator and one two-letter language code.
 */
using System.Collections.Generic;

namespace Veldabex.Core.DTO.Filters
{
	public class LangSetRequest
	{
		public string MandatorName { get; set; }
		public string TwoLetterLanguageCode { get; set; }
		public List<string> Keys { get; set; }
	}
}
