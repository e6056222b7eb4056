// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace WELRODOR.Utils
{
    /// <summary>Conversions between HTML and plain text.</summary>
    public static class HtmlStringTools
    {
        /// <summary>What <see cref="StripHTML"/> removes.</summary>
        public enum EStripType
        {
            /// <summary>Only the markup: tags, comments, script and style blocks; entities stay as they are.</summary>
            Tags,
            /// <summary>The markup, and the text is made plain: entities decoded, whitespace collapsed.</summary>
            TagsAndText
        }

        private static readonly Regex ScriptOrStyle = new Regex(@"<(script|style)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex Comment = new Regex(@"<!--.*?-->", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex Tag = new Regex(@"</?[A-Za-z!][^>]*>", RegexOptions.Compiled);
        private static readonly Regex LineBreakTag = new Regex(@"<br\s*/?>|</?(p|div|li|tr|h[1-6])\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex Spaces = new Regex(@"[ \t\f\v]+", RegexOptions.Compiled);
        private static readonly Regex ManyLineBreaks = new Regex(@"\s*\n\s*", RegexOptions.Compiled);

        // HTML entity names of the characters 160..255 (Latin-1), in code order
        private const string Latin1EntityNames =
            "nbsp iexcl cent pound curren yen brvbar sect uml copy ordf laquo not shy reg macr " +
            "deg plusmn sup2 sup3 acute micro para middot cedil sup1 ordm raquo frac14 frac12 frac34 iquest " +
            "Agrave Aacute Acirc Atilde Auml Aring AElig Ccedil Egrave Eacute Ecirc Euml Igrave Iacute Icirc Iuml " +
            "ETH Ntilde Ograve Oacute Ocirc Otilde Ouml times Oslash Ugrave Uacute Ucirc Uuml Yacute THORN szlig " +
            "agrave aacute acirc atilde auml aring aelig ccedil egrave eacute ecirc euml igrave iacute icirc iuml " +
            "eth ntilde ograve oacute ocirc otilde ouml divide oslash ugrave uacute ucirc uuml yacute thorn yuml";

        private static readonly Dictionary<char, string> NamedEntities = BuildNamedEntities();

        private static Dictionary<char, string> BuildNamedEntities()
        {
            var map = new Dictionary<char, string> { { '&', "amp" }, { '<', "lt" }, { '>', "gt" }, { '"', "quot" }, { '\u20AC', "euro" } };
            string[] names = Latin1EntityNames.Split(' ');
            for (int i = 0; i < names.Length; i++)
            {
                map[(char)(160 + i)] = names[i];
            }

            return map;
        }

        /// <summary>HTML-encodes with named entities where HTML has one (e.g. "ä" gives "&amp;auml;"), numeric ones for other non-ASCII characters.</summary>
        public static string HtmlEncodeNamed(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder sb = new StringBuilder(text.Length + 16);
            foreach (char c in text)
            {
                string name;
                if (NamedEntities.TryGetValue(c, out name))
                {
                    sb.Append('&').Append(name).Append(';');
                }
                else if (c > 127)
                {
                    sb.Append("&#").Append((int)c).Append(';');
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        public static string HtmlDecode(string html)
        {
            return string.IsNullOrEmpty(html) ? html : HttpUtility.HtmlDecode(html);
        }

        /// <summary>Removes all tags, comments and script/style blocks; the text between tags stays (still HTML-encoded).</summary>
        public static string RemoveAllTagElements(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            string result = ScriptOrStyle.Replace(html, string.Empty);
            result = Comment.Replace(result, string.Empty);
            return Tag.Replace(result, string.Empty);
        }

        public static string StripHTML(string html, EStripType stripType)
        {
            string result = RemoveAllTagElements(html);
            if (stripType == EStripType.TagsAndText && !string.IsNullOrEmpty(result))
            {
                result = Spaces.Replace(HttpUtility.HtmlDecode(result).Replace('\u00A0', ' '), " ").Trim();
            }

            return result;
        }

        /// <summary>Plain text of an HTML fragment: line breaks for &lt;br&gt; and block elements (p, div, li, tr, h1-h6), tags removed, entities decoded.</summary>
        public static string HtmlToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            string text = LineBreakTag.Replace(html.Replace("\r", string.Empty).Replace("\n", " "), "\n");
            text = HttpUtility.HtmlDecode(RemoveAllTagElements(text)).Replace('\u00A0', ' ');
            text = Spaces.Replace(text, " ");
            return ManyLineBreaks.Replace(text, "\n").Trim();
        }

        /// <summary>HTML for a plain text: encoded, line breaks as &lt;br /&gt;.</summary>
        public static string TextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return HttpUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br />");
        }
    }
}
