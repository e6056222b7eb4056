/*
 * Mail context for forum activity. It keeps the affected and executing users, the forum and entry
 * data, optional details and a send date, and builds the recipient's basic details from the
 * affected user. The mandator id is passed in, and ResourceLookup uses it to load the mandator
 * once and cache it.
 */
using System;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class ForumContext : IForumContext
    {
        private IAffectedUser _affectedUser;
        private IExecutingUser _executingUser;
        private IForumData _forumData;
        private IEntryData _entryData;
        private DateTime? _dateToSend;
        private string _details;
        private int _executingUserId;
        private Guid _itemId;
        private Guid _mandatorId;
        private Mandator _mandator;

        /// <summary>
        /// dateToSend has no default and must be passed, though null is allowed; details defaults
        /// to null. affectedUser must be non-null because its members are read straight away.
        /// </summary>
        public ForumContext(IAffectedUser affectedUser, IExecutingUser executingUser, IForumData forumData, IEntryData entryData, DateTime? dateToSend, Guid mandatorId, string details = null)
        {
            _affectedUser = affectedUser;
            _executingUser = executingUser;
            _forumData = forumData;
            _entryData = entryData;
            _dateToSend = dateToSend;
            _details = details;
            // Snapshot of the affected user taken now. For an AffectedUser built from only an id,
            // everything except UserId is null or 0.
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

        public IAffectedUser AffectedUser => _affectedUser;

        public IExecutingUser ExecutingUser => _executingUser;

        public IForumData ForumData => _forumData;

        public IEntryData EntryData => _entryData;

        public DateTime? DateToSend => _dateToSend;

        public string Details => _details;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public Guid ItemId => _itemId;

        public Guid MandatorId => _mandatorId;

        /// <summary>
        /// Loads the mandator by MandatorId on the first call only, then resolves the resource key
        /// for the given language through the cached instance.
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
