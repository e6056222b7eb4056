/*
 * Checks a string against a SCORM 1.2 data type. The type's name selects a built-in rule (a
 * pattern, a length limit or an integer range), and its value list adds vocabulary words and
 * further types that are accepted as alternatives. IsValid tries the type's own rule first, then
 * each listed word, then each listed type recursively, so a value passes if any of them accepts
 * it. IsNumber and IsParameter are static helpers for taking element names apart.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Veldabex.Scorm
{
    /// <summary>
    /// A SCORM 1.2 data type as defined in tblSCORMDataType ("CMIDecimal", "CMIVocabulary", ...), with the
    /// values of tblSCORMValue that belong to it: vocabulary words (strings) and further types a value may
    /// also have (e.g. a score is a CMIDecimal or a CMIBlank).
    /// </summary>
    internal class ScormType
    {
        private static readonly Regex NumberPattern = new Regex(@"^[0-9]+$", RegexOptions.Compiled);
        /// <summary>
        /// Takes an optional sign, then digits with an optional fraction or a leading point. "-3",
        /// "3." and "+.5" match; ".", "1e3" and "1,5" do not.
        /// </summary>
        private static readonly Regex DecimalPattern = new Regex(@"^[-+]?([0-9]+(\.[0-9]*)?|\.[0-9]+)$", RegexOptions.Compiled);
        /// <summary>
        /// Takes 1 to 255 characters, none of them whitespace or in Unicode category C (control,
        /// format, private use and the like).
        /// </summary>
        private static readonly Regex IdentifierPattern = new Regex(@"^[^\s\p{C}]{1,255}$", RegexOptions.Compiled);
        /// <summary>
        /// Takes a time of day HH:MM:SS with hours 00 to 23 and one or two optional fraction
        /// digits. "23:59:59.5" matches; "24:00:00" and "9:00:00" do not.
        /// </summary>
        private static readonly Regex TimePattern = new Regex(@"^([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9](\.[0-9]{1,2})?$", RegexOptions.Compiled);
        /// <summary>
        /// Takes elapsed time with 2 to 4 hour digits, e.g. "0001:30:00.25". The hours are bounded
        /// only by their digit count, so "9999:59:59" passes.
        /// </summary>
        private static readonly Regex TimespanPattern = new Regex(@"^[0-9]{2,4}:[0-5][0-9]:[0-5][0-9](\.[0-9]{1,2})?$", RegexOptions.Compiled);
        /// <summary>
        /// Matching ignores case, so "TRUE" and "T" pass as well.
        /// </summary>
        private static readonly Regex TrueFalsePattern = new Regex(@"^(0|1|t|f|true|false)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes single characters separated by commas, optionally inside braces. The whole group
        /// is optional, so "a,b", "{1,2}" and "" all match.
        /// </summary>
        private static readonly Regex ChoicePattern = new Regex(@"^(\{[0-9a-z](,[0-9a-z])*\}|[0-9a-z](,[0-9a-z])*)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes one letter or digit, or nothing.
        /// </summary>
        private static readonly Regex LikertPattern = new Regex(@"^[0-9a-z]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes pairs of single characters joined by a point, e.g. "1.a,2.b" or "{1.a}". Unlike
        /// choice, an empty string fails.
        /// </summary>
        private static readonly Regex MatchingPattern = new Regex(@"^(\{[0-9a-z]\.[0-9a-z](,[0-9a-z]\.[0-9a-z])*\}|[0-9a-z]\.[0-9a-z](,[0-9a-z]\.[0-9a-z])*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes at least one character and no braces, so "" and "{a,b}" fail.
        /// </summary>
        private static readonly Regex SequencingPattern = new Regex(@"^[0-9a-z](,[0-9a-z])*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private readonly string _strName;
        private readonly ArrayList _values;

        private ScormType(string strName, ArrayList values)
        {
            _strName = strName;
            // A null list becomes empty, so IsValid can loop over it and the default rule's Count
            // check works.
            _values = values ?? new ArrayList();
        }

        internal static ScormType CreateType(string strName, ArrayList values)
        {
            return new ScormType(strName, values);
        }

        internal string Name
        {
            get { return _strName; }
        }

        /// <summary>An array index within an element name, e.g. the "0" of "cmi.objectives.0.id".</summary>
        internal static bool IsNumber(string strValue)
        {
            return !string.IsNullOrEmpty(strValue) && NumberPattern.IsMatch(strValue);
        }

        /// <summary>A parameter appended to an element name, e.g. "{target=SCO_2}".</summary>
        internal static bool IsParameter(string strValue)
        {
            return !string.IsNullOrEmpty(strValue) && strValue.StartsWith("{", StringComparison.Ordinal) && strValue.EndsWith("}", StringComparison.Ordinal);
        }

        /// <param name="strValue">The value to check.</param>
        /// <param name="strSubType">For a CMIFeedback: the type of the interaction ("true-false", "choice", ...).</param>
        internal bool IsValid(string strValue, string strSubType)
        {
            // Null is never valid, not even for CMIBlank.
            if (strValue == null)
            {
                return false;
            }

            if (IsValidOwn(strValue, strSubType))
            {
                return true;
            }

            // Words are compared ordinally, so case counts. A type that lists itself among its
            // values is skipped, which stops direct self-recursion.
            foreach (object value in _values)
            {
                string strWord = value as string;
                if (strWord != null && strWord.Equals(strValue, StringComparison.Ordinal))
                {
                    return true;
                }

                ScormType type = value as ScormType;
                if (type != null && type != this && type.IsValid(strValue, strSubType))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsValidOwn(string strValue, string strSubType)
        {
            // The name is matched ignoring case. A null name falls to the default rule.
            switch ((_strName ?? string.Empty).ToLowerInvariant())
            {
                case "cmiblank":
                    return strValue.Length == 0;
                case "cmiboolean":
                    // Only lowercase "true" and "false" pass here, unlike the true-false feedback
                    // pattern.
                    return strValue == "true" || strValue == "false";
                case "cmidecimal":
                    return DecimalPattern.IsMatch(strValue);
                case "cmifeedback":
                    return IsValidFeedback(strValue, strSubType);
                case "cmiidentifier":
                    return IdentifierPattern.IsMatch(strValue);
                case "cmiinteger":
                    // Both ends count: "65536" passes; "65537" and "-1" fail.
                    return IsIntegerInRange(strValue, 0, 65536);
                case "cmisinteger":
                    // Both ends count: "-32768" and "32768" pass, and "+5" parses thanks to
                    // AllowLeadingSign.
                    return IsIntegerInRange(strValue, -32768, 32768);
                case "cmistring255":
                    // Length counts UTF-16 code units, not bytes.
                    return strValue.Length <= 255;
                case "cmistring4096":
                    return strValue.Length <= 4096;
                case "cmitime":
                    return TimePattern.IsMatch(strValue);
                case "cmitimespan":
                    return TimespanPattern.IsMatch(strValue);
                case "cmivocabulary":
                    // only the words of the vocabulary
                    return false;
                default:
                    // a type without rules of its own is defined by its values alone
                    return _values.Count == 0 && strValue.Length <= 4096;
            }
        }

        private static bool IsIntegerInRange(string strValue, int iMin, int iMax)
        {
            int iValue;
            // Only a leading sign is allowed. Whitespace, a decimal point or a thousands separator
            // fails the parse, and so does a number beyond the Int32 range.
            return int.TryParse(strValue, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out iValue)
                && iValue >= iMin && iValue <= iMax;
        }

        private static bool IsValidFeedback(string strValue, string strInteractionType)
        {
            // A null or unknown interaction type falls to the free-text rule below.
            switch ((strInteractionType ?? string.Empty).ToLowerInvariant())
            {
                case "true-false":
                    return TrueFalsePattern.IsMatch(strValue);
                case "choice":
                    return ChoicePattern.IsMatch(strValue);
                case "likert":
                    return LikertPattern.IsMatch(strValue);
                case "matching":
                    return MatchingPattern.IsMatch(strValue);
                case "sequencing":
                    return SequencingPattern.IsMatch(strValue);
                case "numeric":
                    // Numeric feedback uses the same pattern as CMIDecimal.
                    return DecimalPattern.IsMatch(strValue);
                default:
                    // fill-in, performance and interactions without type: free text
                    return strValue.Length <= 255;
            }
        }
    }
}
