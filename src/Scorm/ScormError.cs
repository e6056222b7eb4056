/*
 * Maps the SCORM 1.2 run-time error codes to their standard message texts, and builds
 * ScormException objects that carry a code with its message and an optional diagnostic.
 * MakeException looks the text up through GetErrorString. A code missing from the table therefore
 * yields an exception whose message is empty, or only ": " followed by the diagnostic.
 */
using System.Collections.Generic;

namespace Veldabex.Scorm
{
    /// <summary>
    /// The error codes of the SCORM 1.2 run-time environment (API error codes).
    /// </summary>
    internal static class ScormError
    {
        internal const int NO_ERROR = 0;
        internal const int GENERAL = 101;
        internal const int INVALID_ARGUMENT = 201;
        internal const int ELEMENT_CANNOT_HAVE_CHILDREN = 202;
        internal const int ELEMENT_NOT_AN_ARRAY = 203;
        internal const int NOT_INITIALIZED = 301;
        internal const int NOT_IMPLEMENTED = 401;
        internal const int INVALID_SET_VALUE_KEYWORD = 402;
        internal const int ELEMENT_IS_READ_ONLY = 403;
        internal const int ELEMENT_IS_WRITE_ONLY = 404;
        internal const int INCORRECT_DATA_TYPE = 405;

        /// <summary>
        /// Holds one entry for each constant above. A new code needs an entry here too, or
        /// GetErrorString gives an empty string for it.
        /// </summary>
        private static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { NO_ERROR, "No error" },
            { GENERAL, "General exception" },
            { INVALID_ARGUMENT, "Invalid argument error" },
            { ELEMENT_CANNOT_HAVE_CHILDREN, "Element cannot have children" },
            { ELEMENT_NOT_AN_ARRAY, "Element not an array - cannot have count" },
            { NOT_INITIALIZED, "Not initialized" },
            { NOT_IMPLEMENTED, "Not implemented error" },
            { INVALID_SET_VALUE_KEYWORD, "Invalid set value, element is a keyword" },
            { ELEMENT_IS_READ_ONLY, "Element is read only" },
            { ELEMENT_IS_WRITE_ONLY, "Element is write only" },
            { INCORRECT_DATA_TYPE, "Incorrect data type" }
        };

        internal static string GetErrorString(int iSCORMError)
        {
            string strMessage;
            // An unknown code, e.g. 999, gives string.Empty instead of throwing.
            return Messages.TryGetValue(iSCORMError, out strMessage) ? strMessage : string.Empty;
        }

        internal static ScormException MakeException(int iSCORMError)
        {
            // With a null diagnostic the exception's message is only the standard text, e.g. "Not
            // initialized" for 301.
            return MakeException(iSCORMError, null);
        }

        internal static ScormException MakeException(int iSCORMError, string strDiagnostic)
        {
            // With a diagnostic such as "cmi.core.score.raw", code 403 becomes the message
            // "Element is read only: cmi.core.score.raw".
            return new ScormException(iSCORMError, GetErrorString(iSCORMError), strDiagnostic);
        }
    }
}
