/*
 * Decides whether a user may follow a link to a data exchange. The link is accessible only when
 * BODataExchangeAreas does not report the exchange as blocked for the stored user and the injected
 * link type checker accepts the link type.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker.AccessibilityCheckers
{
    /// <summary>
    /// Linkchecker for information exchange links.
    /// </summary>
    [ComVisible(true)]
    public class DataExchangeLinkAccessChecker : ILinkAccessChecker
    {
        private readonly Guid _dataExchangeId;
        private readonly int _userId;
        private readonly ILinkTypeChecker _linkTypeChecker;

        public DataExchangeLinkAccessChecker(Guid dataExchangeId, int userId, ILinkTypeChecker linkTypeChecker)
        {
            _dataExchangeId = dataExchangeId;
            _userId = userId;
            _linkTypeChecker = linkTypeChecker;
        }

        public bool IsLinkAccessible()
        {
            // The blocking lookup runs first, and because && short-circuits, the link type checker
            // is never consulted for a blocked user.
            return !BODataExchangeAreas.IsBlockedForUser(_userId, _dataExchangeId) && _linkTypeChecker.IsLinkTypeValid();
        }
    }
}
