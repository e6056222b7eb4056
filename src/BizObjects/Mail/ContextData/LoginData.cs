/*
 * Carries token details and the affected user for a login-related mail, alongside the
 * coordinated-mail fields. There are two constructors. One takes only token data and creates an
 * empty AffectedUser. The other takes a real user, records whether that user is the sole
 * recipient, and copies the user's name, email, language and logon into AffectedUserDetails.
 * ResourceLookup loads the mandator on its first call and caches it for later calls.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class LoginData : ILoginData, ICoordinatedMailContext
    {
        private ITokenData _tokenData;
        private IAffectedUser _affectedUser;
        private bool _isSoleRecipient;
        private Guid _mandatorId;
        private DateTime? _dateToSend;
        private int _executingUserId;
        private Guid _itemId;
        private Mandator _mandator;

        public LoginData(ITokenData tokenData,
            Guid mandatorId,
            DateTime? dateToSend = null)
        {
            _tokenData = tokenData;
            _mandatorId = mandatorId;
            // The token-only constructor supplies a fresh AffectedUser so the AffectedUser
            // property is not null; AffectedUserDetails stays null here until a caller assigns it.
            _affectedUser = new AffectedUser();
            _dateToSend = dateToSend;
        }

        public LoginData(IAffectedUser affectedUser, 
            ITokenData tokenData, 
            bool isSoleRecipient,
            Guid mandatorId,
            DateTime? dateToSend = null)
        {
            _affectedUser = affectedUser;
            _tokenData = tokenData;
            _isSoleRecipient = isSoleRecipient;
            _mandatorId = mandatorId;
            _dateToSend = dateToSend;

            // These details are a snapshot taken at construction, so reassigning fields on
            // affectedUser later does not change them. affectedUser must be non-null or this line
            // throws.
            this.AffectedUserDetails = new UserBasicDetails
            {
                UserId = affectedUser.UserId,
                FirstName = affectedUser.Firstname,
                LastName = affectedUser.Lastname,
                BusinessEmail = affectedUser.Email,
                LanguageId = affectedUser.LanguageId,
                Logon = affectedUser.Username
            };
        }

        public ITokenData TokenData => _tokenData;

        public IAffectedUser AffectedUser => _affectedUser;

        public bool IsSoleRecipient => _isSoleRecipient;

        public Guid MandatorId => _mandatorId;

        public DateTime? DateToSend => _dateToSend;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public System.Guid ItemId => _itemId;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            // The mandator is fetched once from BOMandator.GetMandator and reused on later
            // lookups.
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
