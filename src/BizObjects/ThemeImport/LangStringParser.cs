/*
 * Picks one display string from a list of language-tagged values for a configured language or
 * language culture. Three overload pairs turn different generated langstring arrays into
 * LangString lists and hand them to the list overload, where the choice is made. The pairs without
 * an emptyValue argument use the value given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.Ims.Metadata.V1P1;
using Veldabex.Ims.Metadata.V1P2;
using Veldabex.Ims.Metadata.Welrodor;
using langstringType = Veldabex.Ims.Metadata.V1P1.langstringType;


namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public class LangStringParser
    {
        private readonly string _unknownValue;
        private readonly string _language;
        private readonly string _languageCulture;

        public LangStringParser(string language, string languageCulture, string unknownValue = null)
        {
            _language = language;
            _languageCulture = languageCulture;
            // Optional; when it isn't passed, the short overloads return null for missing input.
            _unknownValue = unknownValue;
        }

        public string ParseLangString(Veldabex.Ims.Metadata.Welrodor.langstringType[] langStringList)
        {
            return ParseLangString(langStringList, _unknownValue);
        }

        public string ParseLangString(Veldabex.Ims.Metadata.Welrodor.langstringType[] langStringList, string emptyValue)
        {
            // A null or empty array never reaches the list overload and yields emptyValue
            // directly.
            if (langStringList == null || langStringList.Length == 0)
            {
                return emptyValue;
            }

            return ParseLangString(langStringList.Select(l => new LangString(l.lang, l.Value)).ToList(), emptyValue);
        }

        public string ParseLangString(Veldabex.Ims.Metadata.V1P1.langstringType[] langStringList)
        {
            return ParseLangString(langStringList, _unknownValue);
        }

        public string ParseLangString(Veldabex.Ims.Metadata.V1P1.langstringType[] langStringList, string emptyValue)
        {
            if (langStringList == null || langStringList.Length == 0)
            {
                return emptyValue;
            }

            return ParseLangString(langStringList.Select(l => new LangString(l.lang, l.Value)).ToList(), emptyValue);
        }

        public string ParseLangString(Veldabex.Ims.Metadata.V1P2.langstringType[] langStringList)
        {
            return ParseLangString(langStringList, _unknownValue);
        }

        public string ParseLangString(Veldabex.Ims.Metadata.V1P2.langstringType[] langStringList, string emptyValue)
        {
            if (langStringList == null || langStringList.Length == 0)
            {
                return emptyValue;
            }

            return ParseLangString(langStringList.Select(l => new LangString(l.lang, l.Value)).ToList(), emptyValue);
        }

        public string ParseLangString(List<LangString> langStrings, string emptyValue)
        {
            string value = null;
            foreach (var langString in langStrings)
            {
                // The first non-null Value is kept as the fallback, so without a language match
                // the earliest such entry wins.
                if (value == null)
                {
                    value = langString.Value;
                }
                if (langString.Lang != null)
                {
                    //Does the language or entire language culture match with the given languages?
                    if (langString.Lang.Equals(_language, StringComparison.InvariantCultureIgnoreCase) || langString.Lang.Equals(_languageCulture, StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = langString.Value;

                        break;
                    }
                }
            }

            // emptyValue comes back for an empty list, or when the kept value is null, as with a
            // matching entry whose Value is null.
            return value ?? emptyValue;
        }
    }

    [ComVisible(true)]
    public class LangString
    {
        /// <summary>
        /// Entries with a null Lang can only serve as the fallback, never as a match.
        /// </summary>
        public string Lang { get; set; }
        public string Value { get; set; }

        public LangString(string lang, string value)
        {
            Lang = lang;
            Value = value;
        }
    }
}
