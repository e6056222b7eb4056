/*
 * Adds a first and last name, an item name and a user string to the mail context.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IDocumentContext : ICoordinatedMailContext
    {
        string Firstname { get; }

        string Lastname { get; }

        string ItemName { get; }

        string User { get; }
    }
}
