/*
 * Decides forum link access only from BOForums.IsBlockedForUser for the stored user and forum.
 * Unlike the other checkers it takes no link type checker, so any link type is accepted for an
 * unblocked forum.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Linker.AccessibilityCheckers
{
    /// <summary>
    /// Linkchecker for forum links.
    /// </summary>
    [ComVisible(true)]
    public class ForumLinkAccessChecker : ILinkAccessChecker
    {
        private readonly Guid _forumId;
        private readonly int _userId;

        public ForumLinkAccessChecker(Guid forumId, int userId)
        {
            _forumId = forumId;
            _userId = userId;
        }

        public bool IsLinkAccessible()
        {
            return !BOForums.IsBlockedForUser(_userId, _forumId);
        }
    }
}
