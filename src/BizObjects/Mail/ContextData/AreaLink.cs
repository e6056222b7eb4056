/*
 * Read-only title with an internal and an external link for an area, as carried by
 * DataExchangeContext.
 */
using System;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class AreaLink : IAreaLink
    {
        private readonly string _title;
        private readonly string _link;
        private readonly string _linkExternal;

        /// <summary>
        /// The default form uses empty strings, so none of its getters returns null.
        /// </summary>
        public AreaLink()
        {
            _title = String.Empty;
            _link = String.Empty;
            _linkExternal = String.Empty;
        }

        /// <summary>
        /// Arguments are stored as they are, null included.
        /// </summary>
        public AreaLink(string title, string link, string linkExternal)
        {
            _title = title;
            _link = link;
            _linkExternal = linkExternal;
        }

        public string Title => _title;

        public string Link => _link;

        public string LinkExternal => _linkExternal;
    }

}
