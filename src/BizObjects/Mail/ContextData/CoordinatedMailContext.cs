/*
 * Holds the per-recipient data a coordinated mail needs: the affected user, the mandator id, an
 * optional send date, an item id and the executing user id. All of these are fixed at
 * construction; only AffectedUserDetails can be assigned later. ResourceLookup resolves localized
 * strings through the mandator, which it loads on first use and reuses afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;


namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class CoordinatedMailContext : ICoordinatedMailContext
    {
        private IAffectedUser _affectedUser;
        private Guid _mandatorId;
        private DateTime? _dateToSend;
        private int _executingUserId;
        private Guid _itemId;
        private Mandator _mandator;

        public CoordinatedMailContext(IAffectedUser affectedUser, 
            Guid mandatorId,
            DateTime? dateToSend = null,
            Guid? itemId = null,
            int? executingUserId = null)
        {
            _mandatorId = mandatorId;
            _affectedUser = affectedUser;
            _dateToSend = dateToSend;
            // A missing item id becomes Guid.Empty and a missing executing user id becomes 0, so
            // the non-nullable properties always have a value.
            _itemId = itemId ?? Guid.Empty;
            _executingUserId = executingUserId ?? 0;
        }

        public IAffectedUser AffectedUser => _affectedUser;

        public Guid MandatorId => _mandatorId;

        public DateTime? DateToSend => _dateToSend;

        public int ExecutingUserId => _executingUserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public System.Guid ItemId => _itemId;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            // The mandator is fetched by MandatorId only on the first lookup and kept in _mandator
            // for later ones.
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
