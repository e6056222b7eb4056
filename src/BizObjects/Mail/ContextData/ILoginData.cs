/*
 * Adds token data and the affected user to the common mail context.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ILoginData : ICoordinatedMailContext
    {
        ITokenData TokenData { get; }

        IAffectedUser AffectedUser { get; }
    }
}
