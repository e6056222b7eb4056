/*
 * Mail context for a data exchange notice. It keeps the area and posting links, the affected and
 * current users and an entry stamp, and derives from them the executing user id and the
 * recipient's basic details. The mandator id is passed in separately rather than read from either
 * user. ResourceLookup translates keys through a mandator that is loaded once and then cached.
 */
using System;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class DataExchangeContext : IDataExchangeContext
    {
        private readonly IAreaLink _areaLinkData;
        private readonly IPostingLink _postingLinkData;
        private readonly IAffectedUser _affectedUser;
        private readonly IExecutingUser _currentUser;
        private readonly IEntryStamp _entryStamp;
        private int _executingUserId;
        private Guid _itemId;
        private DateTime? _dateToSend;
        private Guid _mandatorId;
        private Mandator _mandator;

        /// <summary>
        /// currentUser and affectedUser must be non-null because their members are read here. The
        /// links and the entry stamp are stored without checks.
        /// </summary>
        public DataExchangeContext(IAreaLink areaLinkData, IPostingLink postingLinkData, IAffectedUser affectedUser, IExecutingUser currentUser, IEntryStamp entryStamp, Guid mandatorId, DateTime? dateToSend = null)
        {
            _areaLinkData = areaLinkData;
            _postingLinkData = postingLinkData;
            _affectedUser = affectedUser;
            _currentUser = currentUser;
            _entryStamp = entryStamp;
            // The executing user id is read once from currentUser and kept in a field, so
            // ExecutingUserId does not call back into that object.
            _executingUserId = currentUser.UserId;
            // Recipient details come from affectedUser, while the executing id above comes from
            // currentUser. For an AffectedUser built with only an id, the names, email and logon
            // copied here are null and LanguageId is 0.
            AffectedUserDetails = new UserBasicDetails()
            {
                UserId = affectedUser.UserId,
                FirstName = affectedUser.Firstname,
                LastName = affectedUser.Lastname,
                BusinessEmail = affectedUser.Email,
                LanguageId = affectedUser.LanguageId,
                Logon = affectedUser.Username
            };
            _mandatorId = mandatorId;
            _dateToSend = dateToSend;
        }

        public IAreaLink AreaLinkData => _areaLinkData;

        public IPostingLink PostingLinkData => _postingLinkData;

        public IAffectedUser AffectedUser => _affectedUser;

        public IExecutingUser CurrentUser => _currentUser;

        public IEntryStamp EntryStamp => _entryStamp;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public Guid ItemId => _itemId;

        public DateTime? DateToSend => _dateToSend;

        public Guid MandatorId => _mandatorId;

        /// <summary>
        /// On the first call the mandator is fetched by MandatorId and cached. Every later call
        /// reuses it to resolve the key for the given language.
        /// </summary>
        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }
            return _mandator.ResourceString(languageId, resourceKey);
        }
    }

}
