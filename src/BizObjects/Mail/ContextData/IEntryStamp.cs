/*
 * Holds today's date, new and modified entries and a timestamp, each already as a string.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IEntryStamp
    {
        string Today { get; }

        string NewEntries { get; }

        string ModifiedEntries { get; }

        string Timestamp { get; }
    }
}
