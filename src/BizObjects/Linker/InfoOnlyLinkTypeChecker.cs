using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Validates link type for only info links.
	/// </summary>
	[ComVisible(true)]
	public class InfoOnlyLinkTypeChecker : ILinkTypeChecker
	{
		private readonly ItemLinkType _linkType;
		private readonly bool _isInfoLinkGenerated;

		public InfoOnlyLinkTypeChecker(LinkItem linkItem)
		{
			_linkType = linkItem.LinkType;
			_isInfoLinkGenerated = linkItem.IsInfoLinkGenerated;

		}

		public InfoOnlyLinkTypeChecker(LinkDetails linkDetails)
		{
			_linkType = linkDetails.LinkType;
			_isInfoLinkGenerated = linkDetails.IsInfoLinkGenerated;
		}

		/// <summary>
		/// Determines whether the link type is valid
		/// </summary>
		public virtual bool IsLinkTypeValid()
		{
			// Direct links pass whatever their flag. Info links pass only when an info link is
			// generated. Every other type fails.
			return (_linkType == ItemLinkType.Info && _isInfoLinkGenerated) ||
				   (_linkType == ItemLinkType.Direct);
		}
	}
}
