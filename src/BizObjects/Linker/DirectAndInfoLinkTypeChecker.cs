/*
 * Captures a link's type and its two generation flags at construction, from either a LinkItem or a
 * LinkDetails, so IsLinkTypeValid can later judge them without the source object.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Validates link type for Direct and Info links
	/// </summary>
	[ComVisible(true)]
	public class DirectAndInfoLinkTypeChecker : ILinkTypeChecker
	{
		private readonly ItemLinkType _linkType;
		private readonly bool _isLinkGenerated;
		private readonly bool _isInfoLinkGenerated;

		public DirectAndInfoLinkTypeChecker(LinkItem linkItem)
		{
			if (linkItem == null)
			{
				throw new ArgumentNullException(nameof(linkItem));
			}
			_linkType = linkItem.LinkType;
			_isLinkGenerated = linkItem.IsLinkGenerated;
			_isInfoLinkGenerated = linkItem.IsInfoLinkGenerated;
		}

		public DirectAndInfoLinkTypeChecker(LinkDetails linkDetails)
		{
			_linkType = linkDetails.LinkType;
			_isLinkGenerated = linkDetails.IsLinkGenerated;
			_isInfoLinkGenerated = linkDetails.IsInfoLinkGenerated;
		}

		/// <summary>
		/// Is the link type valid for direct and info
		/// </summary>
		public virtual bool IsLinkTypeValid()
		{
			// Valid when the type is Direct with the link flag set, or Info with the info link
			// flag set; for example, Info with only IsLinkGenerated true yields false. Any other
			// link type is invalid.
			return (_linkType == ItemLinkType.Direct && _isLinkGenerated) ||
					(_linkType == ItemLinkType.Info && _isInfoLinkGenerated);
		}
	}
}
