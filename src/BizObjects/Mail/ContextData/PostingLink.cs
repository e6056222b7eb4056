/*
 * Immutable link record holding a title, a link and an external link, exposed to COM.
 */
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class PostingLink : IPostingLink, IBaseLink
    {
        private readonly string _title;
        private readonly string _link;
        private readonly string _linkExternal;

        public PostingLink()
        {
            // The parameterless constructor uses empty strings so that none of the properties is
            // null.
            _title = string.Empty;
            _link = string.Empty;
            _linkExternal = string.Empty;
        }

        public PostingLink(string title, string link, string linkExternal)
        {
            // Values are stored exactly as given, including null.
            _title = title;
            _link = link;
            _linkExternal = linkExternal;
        }

        public string Title => _title;

        public string Link => _link;

        public string LinkExternal => _linkExternal;
    }
}
