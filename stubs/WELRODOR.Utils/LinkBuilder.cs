// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace WELRODOR.Utils
{
    /// <summary>Builds relative or absolute URLs: query parameters, fragment, and a javascript window.open call.</summary>
    public static class LinkBuilder
    {
        /// <summary>
        /// Appends <c>name=value</c> to the query of <paramref name="url"/> (before any fragment), both URL-encoded.
        /// <paramref name="replaceExisting"/>: when true, parameters of the same name (ignoring case) already in the
        /// query are removed first; otherwise the parameter is added even if present. A null value leaves the URL unchanged.
        /// Values are written invariantly (bool as "true"/"false", Guid as "D", dates as ISO 8601).
        /// </summary>
        public static string AddQueryParam(this string url, string name, object value, bool replaceExisting = false)
        {
            if (string.IsNullOrEmpty(name) || value == null)
            {
                return url;
            }

            string fragment;
            string path;
            string query = SplitUrl(url ?? string.Empty, out path, out fragment);

            List<string> parts = string.IsNullOrEmpty(query)
                ? new List<string>()
                : query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (replaceExisting)
            {
                parts.RemoveAll(part => string.Equals(Uri.UnescapeDataString(part.Split('=')[0]), name, StringComparison.OrdinalIgnoreCase));
            }

            parts.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(FormatValue(value)));
            return path + "?" + string.Join("&", parts) + fragment;
        }

        /// <summary>Sets the fragment (<c>#fragment</c>) of <paramref name="url"/>, replacing an existing one.</summary>
        public static string AddFragment(string url, string fragment)
        {
            string source = url ?? string.Empty;
            int hash = source.IndexOf('#');
            string withoutFragment = hash >= 0 ? source.Substring(0, hash) : source;
            return string.IsNullOrEmpty(fragment) ? withoutFragment : withoutFragment + "#" + fragment;
        }

        /// <summary>
        /// The javascript call <c>window.open('url','windowName','options')</c> (strings escaped for single quotes;
        /// the options argument is left out when empty).
        /// </summary>
        public static string BuildJsWindowOpenLink(string url, string windowName, string options)
        {
            StringBuilder sb = new StringBuilder("window.open('");
            sb.Append(JsEscape(url)).Append("','").Append(JsEscape(windowName)).Append('\'');
            if (!string.IsNullOrEmpty(options))
            {
                sb.Append(",'").Append(JsEscape(options)).Append('\'');
            }

            return sb.Append(')').ToString();
        }

        private static string SplitUrl(string url, out string path, out string fragment)
        {
            int hash = url.IndexOf('#');
            fragment = hash >= 0 ? url.Substring(hash) : string.Empty;
            string rest = hash >= 0 ? url.Substring(0, hash) : url;
            int question = rest.IndexOf('?');
            path = question >= 0 ? rest.Substring(0, question) : rest;
            return question >= 0 ? rest.Substring(question + 1) : string.Empty;
        }

        private static string FormatValue(object value)
        {
            if (value is bool b)
            {
                return b ? "true" : "false";
            }

            if (value is Guid g)
            {
                return g.ToString("D");
            }

            if (value is DateTime d)
            {
                return d.ToString("s", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string JsEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }
    }
}
