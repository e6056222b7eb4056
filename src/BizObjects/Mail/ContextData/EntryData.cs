/*
 * Plain holder for an entry's subject, external link, text and creation date, as passed to
 * ForumContext. The date is kept as an already formatted string.
 */
namespace Veldabex.BizObjects.Mail.ContextData
{
    public class EntryData : IEntryData
    {
        private string _subject;
        private string _externalLink;
        private string _text;
        private string _createdDate;

        public EntryData(string subject, string externalLink, string text, string createdDate)
        {
            _subject = subject;
            _externalLink = externalLink;
            _text = text;
            _createdDate = createdDate;
        }

        /// <summary>
        /// Sets only the creation date. Subject, link and text stay null here, not empty strings.
        /// </summary>
        public EntryData(string createdDate)
        {
            _createdDate = createdDate;
        }

        public string Subject => _subject;

        public string ExternalLink => _externalLink;

        public string Text => _text;

        public string CreatedDate => _createdDate;
    }
}
