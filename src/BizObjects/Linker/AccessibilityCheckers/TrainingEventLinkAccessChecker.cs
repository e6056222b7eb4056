/*
 * Decides training event link access: the link type checker must accept the link, and BOItems must
 * not report the event as blocked for the user under ItemType.Training.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.AccessibilityCheckers
{
    /// <summary>
    /// Linkchecker for training event links.
    /// </summary>
    [ComVisible(true)]
    public class TrainingEventLinkAccessChecker : ILinkAccessChecker
    {
        private readonly Guid _trainingEventId;
        private readonly int _userId;
        private readonly ILinkTypeChecker _linkChecker;

        public TrainingEventLinkAccessChecker(Guid trainingEventId, int userId, ILinkTypeChecker linkChecker)
        {
            _trainingEventId = trainingEventId;
            _userId = userId;
            _linkChecker = linkChecker;
        }

        public bool IsLinkAccessible()
        {
            // The type check runs first here, so the blocking lookup is skipped whenever the link
            // type is rejected.
            return _linkChecker.IsLinkTypeValid() &&
                   !BOItems.IsItemBlocked(_trainingEventId, ItemType.Training, _userId); //not blocked
        }
    }
}
