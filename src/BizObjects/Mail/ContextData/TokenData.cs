/*
 * Immutable holder for a mandator name, a token and the token's lifetime, all kept as strings
 * exactly as the constructor receives them and exposed read-only to COM.
 */
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class TokenData : ITokenData
    {
        private string _mandatorName;
        private string _token;
        private string _tokenLifetime;

        public TokenData(string mandatorName,
            string token,
            string tokenLifetime)
        {
            _mandatorName = mandatorName;
            _token = token;
            _tokenLifetime = tokenLifetime;
        }

        public string MandatorName => _mandatorName;

        public string Token => _token;

        public string TokenLifetime => _tokenLifetime;
    }
}
