/*
 * Read-only set of four strings describing entries: today, new entries, modified entries and a
 * timestamp. All four are kept as text, so any formatting happens before construction.
 */
using System;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class EntryStamp : IEntryStamp
    {
        private readonly string _today;
        private readonly string _newentries;
        private readonly string _modifiedentries;
        private readonly string _timestamp;

        /// <summary>
        /// Empty-string defaults keep every getter non-null for a stamp built without data.
        /// </summary>
        public EntryStamp()
        {
            _today = String.Empty;
            _newentries = String.Empty;
            _modifiedentries = String.Empty;
            _timestamp = String.Empty;
        }

        /// <summary>
        /// Values are stored unchecked, so passing null makes the matching getter return null.
        /// </summary>
        public EntryStamp(string today, string newentries, string modifiedentries, string timestamp)
        {
            _today = today;
            _newentries = newentries;
            _modifiedentries = modifiedentries;
            _timestamp = timestamp;
        }

        public string Today => _today;

        public string NewEntries => _newentries;

        public string ModifiedEntries => _modifiedentries;

        public string Timestamp => _timestamp;
    }

}
