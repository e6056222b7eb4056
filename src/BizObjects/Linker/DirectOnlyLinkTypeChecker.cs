using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Validates link type for only direct links.
	/// </summary>
	[ComVisible(true)]
	public class DirectOnlyLinkTypeChecker : ILinkTypeChecker
	{
		private readonly ItemLinkType _linkType;
		private readonly bool _isDirectLinkGenerated;

		public DirectOnlyLinkTypeChecker(LinkDetails linkDetails)
		{
			_linkType = linkDetails.LinkType;
			_isDirectLinkGenerated = linkDetails.IsLinkGenerated;

		}

		/// <summary>
		/// Determines whether the link type is valid
		/// </summary>
		public virtual bool IsLinkTypeValid()
		{
			// Only a Direct link with its flag set passes. Info links are rejected even when an
			// info link is generated.
			return _linkType == ItemLinkType.Direct && _isDirectLinkGenerated;
		}
	}
}
