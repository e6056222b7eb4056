/*
 * Carries the data for a mail about a module made available to a user: the module name, an
 * optional status list of its items, the availability window as preformatted strings, and the
 * module id. Both constructors store the same values, except that only the first sets
 * ModuleItemsStatusList. Both build AffectedUserDetails from the affected user. The module id also
 * serves as ItemId. ResourceLookup loads the mandator on first use and reuses it.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class ModuleNotificationContext : IModuleNotificationContext, ICoordinatedMailContext
    {
        private IAffectedUser _affectedUser;
        private string _itemAvailableFrom;
        private string _itemAvailableTo;
        private string _module;
        private string _moduleItemsStatusList;
        private Guid _moduleId;
        private int _executingUserId;
        private Guid _itemId;
        private DateTime? _dateToSend;
        private Guid _mandatorId;
        private Mandator _mandator;

        public ModuleNotificationContext(string module,
            string moduleItemsStatusList,
            string itemAvailableFrom,
            string itemAvailableTo,
            Guid moduleId,
            IAffectedUser affectedUser,
            Guid mandatorId,
            DateTime? dateToSend = null
            )
        {
            _module = module;
            _moduleItemsStatusList = moduleItemsStatusList;
            _itemAvailableFrom = itemAvailableFrom;
            _itemAvailableTo = itemAvailableTo;
            _moduleId = moduleId;
            // ItemId is the module id itself, which ties the mail to the module rather than to a
            // separate item.
            _itemId = moduleId;
            _affectedUser = affectedUser;
            _mandatorId = mandatorId;
            _dateToSend = dateToSend;

            // Only the id, first and last name and language are copied; email and logon are left
            // unset in these details. affectedUser must not be null or this throws.
            AffectedUserDetails = new UserBasicDetails
            {
                UserId = _affectedUser.UserId,
                FirstName = _affectedUser.Firstname,
                LastName = _affectedUser.Lastname,
                LanguageId = _affectedUser.LanguageId
            };
        }

        /// <summary>
        /// This overload takes no status list, so ModuleItemsStatusList stays null for contexts
        /// built this way.
        /// </summary>
        public ModuleNotificationContext(string module,
            string itemAvailableFrom,
            string itemAvailableTo,
            Guid moduleId,
            IAffectedUser affectedUser,
            Guid mandatorId,
            DateTime? dateToSend = null
            )
        {
            _module = module;
            _itemAvailableFrom = itemAvailableFrom;
            _itemAvailableTo = itemAvailableTo;
            _moduleId = moduleId;
            _itemId = moduleId;
            _affectedUser = affectedUser;
            _mandatorId = mandatorId;
            _dateToSend = dateToSend;

            // Makes the same partial copy of the user's details as the other constructor.
            AffectedUserDetails = new UserBasicDetails
            {
                UserId = _affectedUser.UserId,
                FirstName = _affectedUser.Firstname,
                LastName = _affectedUser.Lastname,
                LanguageId = _affectedUser.LanguageId
            };
        }

        public IAffectedUser AffectedUser => _affectedUser;

        public string ItemAvailableFrom => _itemAvailableFrom;

        public string ItemAvailableTo => _itemAvailableTo;

        public string Module => _module;

        public string ModuleItems { get; private set; }

        public string ModuleItemsStatusList => _moduleItemsStatusList;

        public Guid ModuleId => _moduleId;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public Guid ItemId => _itemId;

        public DateTime? DateToSend => _dateToSend;

        public Guid MandatorId => _mandatorId;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            // The mandator is fetched on the first lookup and cached in _mandator for the rest of
            // this instance's life.
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
