/*
 * Passes a user id and session id, as strings, through Cryptor.Encrypt and URL-encodes the result.
 */
using System;
using System.Net.Mail;
using System.Web;
using Veldabex.Core;

namespace Veldabex.BizObjects
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class BOUtil
    {
        public static string GetEncryptedId( Object userId, Object sessionId )
        {
            // A null argument throws on ToString; UrlEncode escapes the output for use in URLs.
            return HttpUtility.UrlEncode(Cryptor.Encrypt(userId.ToString(), sessionId.ToString()));
        }
    }
}
