/*
 * Extends the common mail context with area and posting links, the affected and current user, and
 * an entry stamp.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IDataExchangeContext : ICoordinatedMailContext
    {
        IAreaLink AreaLinkData { get; }

        IPostingLink PostingLinkData { get; }

        IAffectedUser AffectedUser { get; }

        IExecutingUser CurrentUser { get; }

        IEntryStamp EntryStamp { get; }
    }
}
