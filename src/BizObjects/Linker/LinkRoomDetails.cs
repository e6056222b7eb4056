using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Specifies the entity context which is to be linked to
	/// </summary>
	[ComVisible(true)]
	public class LinkRoomDetails : LinkDetails
	{
		/// <summary>
		/// Indicator if the channel is of curriculum type
		/// </summary>
		public bool IsCurriculum { get; set; }
	}

	
}
