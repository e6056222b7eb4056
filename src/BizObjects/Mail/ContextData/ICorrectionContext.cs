/*
 * Pairs the common mail context with an item correction and the user to notify.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ICorrectionContext : ICoordinatedMailContext
    {
        IItemCorrection ItemCorrection { get; }

        IUser UserToNotify { get; }
    }
}
