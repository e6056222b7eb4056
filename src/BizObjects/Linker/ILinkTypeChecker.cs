using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Checks whether the requested link type may be used for a linked object.
	/// </summary>
	[ComVisible(true)]
	public interface ILinkTypeChecker
	{
		/// <summary>
		/// Determines whether the link type is valid
		/// </summary>
		bool IsLinkTypeValid();
	}
}
