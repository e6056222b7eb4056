/*
 * Bundles an item correction with the user to notify. From that user it derives the executing user
 * id, the mandator id and the basic recipient details used for delivery. ResourceLookup loads the
 * mandator on the first call and caches it for later texts.
 */
using System;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class CorrectionContext : ICorrectionContext, ICoordinatedMailContext
    {
        private IItemCorrection _itemCorrection;
        private IUser _userToNotify;
        private int _executingUserId;
        private Guid _itemId;
        private DateTime? _dateToSend;
        private Guid _mandatorId;
        private Mandator _mandator;


        /// <summary>
        /// userToNotify must be non-null and must have a MandatorId; a null MandatorId makes .Value
        /// throw InvalidOperationException during construction. The notified user also counts as
        /// the executing user.
        /// </summary>
        public CorrectionContext(IItemCorrection itemCorrection, IUser userToNotify, DateTime? dateToSend = null)
        {
            _itemCorrection = itemCorrection;
            _userToNotify = userToNotify;
            _executingUserId = userToNotify.UserId;
            // The user's fields are copied into a new UserBasicDetails once, here. The property
            // can be replaced later through its setter.
            AffectedUserDetails = new UserBasicDetails(){
                UserId = userToNotify.UserId,
                FirstName = userToNotify.Firstname,
                LastName = userToNotify.Lastname,
                BusinessEmail = userToNotify.Email,
                LanguageId = userToNotify.LanguageId,
                Logon = userToNotify.Username
            };
            _mandatorId = userToNotify.MandatorId.Value;
            _dateToSend = dateToSend;
        }

        public IItemCorrection ItemCorrection => _itemCorrection;
        public IUser UserToNotify => _userToNotify;
        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public Guid ItemId => _itemId;

        public DateTime? DateToSend => _dateToSend;

        public Guid MandatorId => _mandatorId;

        /// <summary>
        /// Fetches the mandator by MandatorId only when none is cached yet, then resolves the key
        /// in the given language through it.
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
