/*
 * Static pass-through helpers: each hands its arguments to a caller-supplied delegate and returns
 * that delegate's string as is, adding no formatting of its own.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Graph;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class ActionHelper
    {
        public static string GetResourceString(string key, Func<string, string> resourceLookup)
        {
            // Invoking a null resourceLookup throws NullReferenceException.
            return resourceLookup(key);
        }

        public static string GetUserDateTimeString(DataRow row, string field, Func<DataRow, string, string> getDateTimeString)
        {
            return getDateTimeString(row, field);
        }

    }
}
