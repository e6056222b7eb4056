// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Fills a template text whose placeholders are written as <c>{name}</c> (the token form the mail templates use).
    /// Only the names in the list of known placeholders are replaced (names compared ignoring case): with the value from
    /// the data dictionary, or with an empty string when there is no value. Other text in braces is left as it is.
    /// </summary>
    public class StringPatternFiller
    {
        private static readonly Regex Token = new Regex(@"{([^}{]+?)}", RegexOptions.Compiled);

        private readonly string _pattern;
        private readonly HashSet<string> _placeholders;
        private readonly Dictionary<string, string> _data;

        public StringPatternFiller(string pattern, IEnumerable<string> placeholders, IDictionary<string, string> data)
        {
            _pattern = pattern;
            _placeholders = new HashSet<string>(placeholders ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            _data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (data != null)
            {
                foreach (KeyValuePair<string, string> pair in data)
                {
                    if (pair.Key != null)
                    {
                        _data[pair.Key] = pair.Value;
                    }
                }
            }
        }

        /// <summary>The pattern with its known placeholders replaced.</summary>
        public string Fill()
        {
            if (string.IsNullOrEmpty(_pattern))
            {
                return _pattern;
            }

            return Token.Replace(_pattern, match =>
            {
                string name = match.Groups[1].Value;
                string value;
                if (_data.TryGetValue(name, out value))
                {
                    return value ?? string.Empty;
                }

                return _placeholders.Contains(name) ? string.Empty : match.Value;
            });
        }
    }
}
