/*
 * Combines the common mail context with the affected and executing user, forum and entry data, and
 * a details string.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IForumContext : ICoordinatedMailContext
    {
        IAffectedUser AffectedUser { get; }

        IExecutingUser ExecutingUser { get; }

        IForumData ForumData { get; }

        IEntryData EntryData { get; }

        string Details { get; }
    }
}
