/*
 * Packages a news item for mailing to one affected user. It holds the headline, title, body,
 * author and validity start as text, a required send date, an optional context id and the
 * coordinated-mail ids. The constructor copies the affected user's id, email, names, language and
 * logon into AffectedUserDetails. ResourceLookup loads the mandator on demand and reuses it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class NewsContext : INewsContext, ICoordinatedMailContext
    {
        private string _headline;
        private string _title;
        private string _body;
        private string _author;
        private string _validFrom;
        private DateTime? _dateToSend;  
        private Guid? _contextID;
        /// <summary>
        /// Being readonly, the affected user cannot be replaced after construction, while
        /// AffectedUserDetails stays writable.
        /// </summary>
        private readonly IAffectedUser _affectedUser;
        private int _executingUserId;
        private Guid _itemId;
        private Guid _mandatorId;
        private Mandator _mandator;

        /// <summary>
        /// Here dateToSend is a required non-nullable DateTime, so DateToSend always has a value
        /// for news mails.
        /// </summary>
        public NewsContext(string headline,
            string title,
            string body,
            string author,
            string validFrom,
            DateTime dateToSend,
            Guid? contextID,
            IAffectedUser affectedUser,
            int executingUserId,
            Guid mandatorId,
            Guid? itemId = null)
        {
            _headline = headline;
            _title = title;
            _body = body;
            _author = author;
            _validFrom = validFrom;
            _dateToSend = dateToSend;
            _contextID = contextID;
            _affectedUser = affectedUser;
            // affectedUser must be non-null or construction throws at this point, before the
            // executing user, mandator and item ids are stored.
            this.AffectedUserDetails = new UserBasicDetails
            {
                UserId = _affectedUser.UserId,
                BusinessEmail = _affectedUser.Email,
                FirstName = _affectedUser.Firstname,
                LastName = _affectedUser.Lastname,
                LanguageId = _affectedUser.LanguageId,
                Logon = _affectedUser.Username
            };
            _executingUserId = executingUserId;
            _mandatorId = mandatorId;
            // An omitted item id becomes Guid.Empty.
            _itemId = itemId ?? Guid.Empty;
        }

        public string Headline => _headline;

        public string Title => _title;

        public string Body => _body;

        public string Author => _author;

        public string ValidFrom => _validFrom;

        public DateTime? DateToSend => _dateToSend;

        public Guid? ContextID => _contextID;

        public IAffectedUser AffectedUser => _affectedUser;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public Guid ItemId => _itemId;

        public Guid MandatorId => _mandatorId;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            // The first lookup loads the mandator by MandatorId; later lookups reuse the cached
            // instance.
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
