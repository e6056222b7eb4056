/*
 * Describes an entry by subject, external link, text and creation date, all as strings.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IEntryData
    {
        string Subject { get; }

        string ExternalLink { get; }

        string Text { get; }

        string CreatedDate { get; }
    }
}
