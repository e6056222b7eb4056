using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// This is to define the item plus the
	/// over-riding link type
	/// </summary>
	[ComVisible(true)]
	public class LinkSpecification
	{
		/// <summary>
		/// Link types.  The first element is the primary link type
		/// </summary>
		private readonly List<ItemLinkType> _linkTypes = new List<ItemLinkType>();

		/// <summary>
		/// Default constructor
		/// </summary>
		public LinkSpecification()
		{
			// LinkTypes is a read-only view over _linkTypes, so inserts made through the LinkType
			// setter show up in it.
			LinkTypes = _linkTypes.AsReadOnly();
		}

		

		/// <summary>
		/// LinkSpecification constructor with item link types
		/// </summary>
		/// <param name="itemLinkTypes">link types for the link specification</param>
		public LinkSpecification(params ItemLinkType[] itemLinkTypes)
		{
			// The first argument becomes the primary link type. A null array makes AddRange throw.
			_linkTypes.AddRange(itemLinkTypes);
			LinkTypes = _linkTypes.AsReadOnly();
		}



		/// <summary>
		/// Get/Set the linked object id
		/// </summary>
		public object LinkedObjectId { get; set; }

		/// <summary>
		/// Get/Set the type of the linked object
		/// </summary>
		public LinkedObjectType LinkedObjectType { get; set; }

		/// <summary>
		/// Get/Set the link type
		/// </summary>
		public ItemLinkType LinkType
		{
			// With no link types, this returns the enum's default value, 0.
			get { return LinkTypes.FirstOrDefault(); }
			// The new value is inserted at the front, not replaced. The previous primary type
			// moves to second place, and repeated sets keep every value.
			set { _linkTypes.Insert(0, value); }
		}

        /// <summary>
		/// Gets/Sets the link types for the link specification
		/// </summary>
		/// <remarks>The first element is the primary link type</remarks>
        public IReadOnlyList<ItemLinkType> LinkTypes { get; private set; }

		/// <summary>
		/// Indicator of permission checks should be excluded
		/// </summary>
		public bool ShouldExcludePermissionChecks { get; set; }

        /// <summary>
        /// Specifies the main menu which should be applied to the destinaton page
        /// if null the 'internal' default menu will be used throughout
        /// </summary>
		public int? Menu { get; set; }

        /// <summary>
        /// Is the linked object an EducationalCatalogRoom.
        /// </summary>
        public bool IsEduCatalogRoom { get; set; }

        /// <summary>
        /// Is the linked object an EDUHistory Room.
        /// </summary>
        public bool IsEduHistoryRoom { get; set; }
    }
}
