using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Has both the Id of the linked object and the Link/Info link generation bits
	/// </summary>
	[ComVisible(true)]
	public class LinkDetails : LinkSpecification
	{
		/// <summary>
		/// Indicator if the item being request is accessible
		/// </summary>
		public bool IsAccessible { get; set; }

		/// <summary>
		/// Indicator if the link is generated
		/// </summary>
		public bool IsLinkGenerated { get; set; }
		/// <summary>
		/// Indicator if the info link is generated
		/// </summary>
		public bool IsInfoLinkGenerated { get; set; }

        /// <summary>
        /// Indicator if the item being requested is an educational catalog item and unassigned
        /// </summary>
        public bool IsEduCatalogItemAndUnassigned { get; set; }
	}
}
