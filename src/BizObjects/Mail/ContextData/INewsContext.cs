/*
 * Carries a news entry's headline, title, body, author and valid-from date, plus the affected
 * user.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface INewsContext : ICoordinatedMailContext
    {
        string Headline { get; }

        string Title { get; }

        string Body { get; }

        string Author { get; }

        string ValidFrom { get; }

        IAffectedUser AffectedUser { get; }
    }
}
