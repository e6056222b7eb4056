using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker
{
    /// <summary>
    /// Args for a link generated event.
    /// </summary>
    [ComVisible(true)]
    public class LinkGeneratedEvent : EventArgs
    {
        /// <summary>
        /// Set only in the constructor; handlers can read it but not change it.
        /// </summary>
        public ItemLinkType LinkType { get; private set; }

        public LinkGeneratedEvent(ItemLinkType linkType)
        {
            LinkType = linkType;
        }
    }
}
