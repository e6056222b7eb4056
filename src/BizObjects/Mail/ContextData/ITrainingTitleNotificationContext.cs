/*
 * Adds a seminar and a tag, both strings, to the common mail context.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingTitleNotificationContext : ICoordinatedMailContext
    {
        string Seminar { get; }

        string Tag { get; }
    }
}
