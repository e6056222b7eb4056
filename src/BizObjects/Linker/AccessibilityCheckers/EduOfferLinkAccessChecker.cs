using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker.AccessibilityCheckers
{
    /// <summary>
    /// Linkchecker for learning program links.
    /// </summary>
    [ComVisible(true)]
    public class EduOfferLinkAccessChecker : ILinkAccessChecker
    {
        private readonly Guid _eduOfferId;
        private readonly int _userId;
        private readonly ILinkTypeChecker _linkChecker;
        private readonly bool _isCatalogItemOfUser;

        public EduOfferLinkAccessChecker(Guid eduOfferId, int userId, ILinkTypeChecker linkChecker, bool isCatalogItemOfUser = false)
        {
            _eduOfferId = eduOfferId;
            _userId = userId;
            _linkChecker = linkChecker;
            _isCatalogItemOfUser = isCatalogItemOfUser;
        }

        /// <summary>
        /// A catalog item of the user passes without either check, so the link type is not
        /// validated in that case either.
        /// </summary>
        public bool IsLinkAccessible()
        {
            //ignore blocking check when an individual admin has assigned the edu offer as elearning credit or requirement but the item is not (yet) assigned
            if (_isCatalogItemOfUser)
            {
                return true;
            }
            // Both must hold; the link type is only checked when the offer is not blocked.
            return !BOEduOffer.Instance.IsEduOfferBlockedForUser(_eduOfferId, _userId)
                    && _linkChecker.IsLinkTypeValid();
        }
    }
}
