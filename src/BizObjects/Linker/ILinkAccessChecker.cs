using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Checks whether a link to a linked object may be followed by the user.
	/// </summary>
	[ComVisible(true)]
	public interface ILinkAccessChecker
	{
		/// <summary>
		/// Determines whether the link is accessible
		/// </summary>
		bool IsLinkAccessible();
	}
}
