// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Collections.Generic;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Command-line argument parser. Accepted forms: <c>-name=value</c>, <c>/name=value</c>, <c>--name=value</c>,
    /// <c>-name:value</c> and <c>-name value</c> (when the next token is not itself an option).
    /// An option without a value (e.g. <c>-h</c>, <c>-?</c>) gets the value "true".
    /// Surrounding quotes of a value are removed.
    /// </summary>
    public class Arguments
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public Arguments(string[] args)
        {
            if (args == null)
            {
                return;
            }

            string pendingName = null;
            foreach (string arg in args)
            {
                if (arg == null)
                {
                    continue;
                }

                string name;
                string value;
                if (TrySplitOption(arg, out name, out value))
                {
                    if (pendingName != null)
                    {
                        Set(pendingName, "true");
                    }

                    if (value != null)
                    {
                        Set(name, Unquote(value));
                        pendingName = null;
                    }
                    else
                    {
                        pendingName = name;
                    }
                }
                else if (pendingName != null)
                {
                    // "-name value"
                    Set(pendingName, Unquote(arg));
                    pendingName = null;
                }
            }

            if (pendingName != null)
            {
                Set(pendingName, "true");
            }
        }

        /// <summary>Value of the named argument (name compared case-sensitively), or null when absent.</summary>
        public string this[string name]
        {
            get { return this[name, false]; }
        }

        /// <summary>
        /// Value of the named argument, or null when absent.
        /// <paramref name="ignoreCase"/>: when true, the name is matched case-insensitively (so "-C=..." satisfies "c").
        /// </summary>
        public string this[string name, bool ignoreCase]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }

                string value;
                if (_parameters.TryGetValue(name, out value))
                {
                    return value;
                }

                if (ignoreCase)
                {
                    foreach (KeyValuePair<string, string> pair in _parameters)
                    {
                        if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                        {
                            return pair.Value;
                        }
                    }
                }

                return null;
            }
        }

        private void Set(string name, string value)
        {
            // first occurrence wins
            if (!_parameters.ContainsKey(name))
            {
                _parameters.Add(name, value);
            }
        }

        private static bool TrySplitOption(string arg, out string name, out string value)
        {
            name = null;
            value = null;

            int start;
            if (arg.StartsWith("--"))
            {
                start = 2;
            }
            else if (arg.StartsWith("-") || arg.StartsWith("/"))
            {
                start = 1;
            }
            else
            {
                return false;
            }

            if (arg.Length <= start)
            {
                return false;
            }

            // a leading "/" followed by more path separators is a path, not an option
            if (start == 1 && arg[0] == '/' && arg.IndexOf('/', 1) >= 0 && arg.IndexOfAny(new[] { '=', ':' }) < 0)
            {
                return false;
            }

            string body = arg.Substring(start);
            int separator = body.IndexOfAny(new[] { '=', ':' });
            if (separator == 0)
            {
                return false;
            }

            if (separator > 0)
            {
                name = body.Substring(0, separator);
                value = body.Substring(separator + 1);
            }
            else
            {
                name = body;
            }

            return true;
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\'')))
            {
                return value.Substring(1, value.Length - 2);
            }

            return value;
        }
    }
}
