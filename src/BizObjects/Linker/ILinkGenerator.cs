using System.Runtime.InteropServices;
using Veldabex.Web.UI;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Generates the link to a linked object.
	/// </summary>
	[ComVisible(true)]
	public interface ILinkGenerator
	{
		/// <summary>
		/// Generates the link.
		/// </summary>
		string GenerateLink();

		/// <summary>
		/// Generates the link and the options of the command that opens it.
		/// </summary>
		/// <param name="linkOptions">The link options; null when there are none</param>
		string GenerateLink(out LinkOptions linkOptions);
	}
}
