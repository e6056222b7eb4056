/*
 * Carries a self-registration request for mailing. It holds the registrant's name, key, login
 * link, address and reason, and the mandator. Optionally it also holds prepared user details, the
 * executing user, the self-registration link id and a send date. The executing user id and the
 * item id are derived from those optional inputs rather than passed in directly. ResourceLookup
 * fetches the mandator once and reuses it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class SelfRegistrationContext : ISelfRegistrationContext, ICoordinatedMailContext
    {
        private string _userFirstName;
        private string _userLastName;
        private string _userKey;
        private string _loginLink;
        private IAddress _userAddress;
        private string _registrationReason;
        private Guid _mandatorId;
        private Guid? _selfRegistrationLinkId;
        private UserBasicDetails _affectedUserDetails;
        private IExecutingUser _executingUser;
        private int _executingUserId;
        private DateTime? _dateToSend;

        /// <summary>
        /// [NonSerialized] keeps the cached mandator out of serializers that honour the attribute;
        /// ResourceLookup reloads it when it is null.
        /// </summary>
        [NonSerialized] private Mandator _mandator;

        public SelfRegistrationContext(string userFirstName,
            string userLastName,
            string userKey,
            string loginLink,
            IAddress userAddress,
            string registrationReason,
            Guid mandatorId,
            UserBasicDetails userBasicDetails = null,
            IExecutingUser executingUser = null,
            Guid? selfRegistrationLinkId = null,
            DateTime? dateToSend = null)
        {
            _userFirstName = userFirstName;
            _userLastName = userLastName;
            _userKey = userKey;
            _loginLink = loginLink;
            _userAddress = userAddress;
            _registrationReason = registrationReason;
            _mandatorId = mandatorId;
            _selfRegistrationLinkId = selfRegistrationLinkId;
            // Optional details are stored as given, so AffectedUserDetails is null when the caller
            // omits them.
            _affectedUserDetails = userBasicDetails;
            _executingUser = executingUser;
            // Without an executing user the id falls back to 0. For example, an IExecutingUser
            // with UserId 42 gives ExecutingUserId 42.
            _executingUserId = _executingUser != null ? _executingUser.UserId : 0;
            _dateToSend = dateToSend;
        }

        public string UserFirstName => _userFirstName;

        public string UserLastName => _userLastName;

        public string UserKey => _userKey;

        public string LoginLink => _loginLink;


        public UserBasicDetails AffectedUserDetails
        {
            get { return _affectedUserDetails; }
            set { _affectedUserDetails = value; }
        }

        public IAddress UserAddress => _userAddress;

        public string RegistrationReason => _registrationReason;

        public IExecutingUser ExecutingUser => _executingUser;

        public Guid MandatorId => _mandatorId;

        public Guid? SelfRegistrationLinkId => _selfRegistrationLinkId;

        /// <summary>
        /// The self-registration link id serves as ItemId, with Guid.Empty when none was given.
        /// </summary>
        public Guid ItemId => !_selfRegistrationLinkId.HasValue ? Guid.Empty : _selfRegistrationLinkId.Value;

        public int ExecutingUserId => _executingUserId;

        public DateTime? DateToSend => _dateToSend;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                // Loaded on the first lookup and kept for later calls.
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
