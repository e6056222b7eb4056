using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// Class containing a LinkType and boolean values that hold information about generation of info and direct links.
    /// </summary>
    [ComVisible(true)]
    public class LinkItem
    {
        //Public fields are used here to enable in-place modification when using delegates
        public ItemLinkType LinkType;
        public bool IsInfoLinkGenerated;
        public bool IsLinkGenerated;
        public Guid ItemId;

        public LinkItem(Guid itemId, ItemLinkType linkType, bool isInfoLinkGenerated, bool isLinkGenerated)
        {
            ItemId = itemId;
            LinkType = linkType;
            IsInfoLinkGenerated = isInfoLinkGenerated;
            IsLinkGenerated = isLinkGenerated;
        }

        /// <summary>
        /// Leaves LinkType at its default and both generated flags false.
        /// </summary>
        public LinkItem(Guid itemId)
        {
            ItemId = itemId;
        }
    }
}
