/*
 * Holds a token with its lifetime and the mandator name, all as strings.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITokenData
    {
        string MandatorName { get; }

        string Token { get; }

        string TokenLifetime { get; }
    }
}
