using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// The kind of link that is generated for a linked object.
	/// The value 0 (<c>default(ItemLinkType)</c>) means that no link type was requested.
	/// </summary>
	[ComVisible(true)]
	public enum ItemLinkType
	{
		/// <summary>
		/// Link that opens the object directly (e.g. starts a test or a document)
		/// </summary>
		Direct = 1,

		/// <summary>
		/// Link to the info view of the object
		/// </summary>
		Info = 2,

		/// <summary>
		/// Link (or script call) that executes the object
		/// </summary>
		Execute = 3,

		/// <summary>
		/// Like <see cref="Execute"/>, for the newer viewers (e.g. the PDF viewer of the tablet app)
		/// </summary>
		ExecuteNew = 4
	}
}
