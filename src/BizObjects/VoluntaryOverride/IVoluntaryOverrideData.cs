/*
 * Per-user, per-item data operations: choosing the override trigger, expiring items, checking
 * SCORM sessions, locking and unlocking items, and listing the expirable items of a module.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.VoluntaryOverride
{
    [ComVisible(true)]
    public interface IVoluntaryOverrideData
    {
        VoluntaryOverrideTrigger TriggerForVoluntaryOverride(int userId, Guid itemId);

        void ExpireItem(int userId, Guid itemId);

        /// <summary>
        /// Returns a bool and fills themesWithSessions through an out parameter.
        /// </summary>
        bool DoesScormSessionExist(int userId, Guid itemId, out List<string> themesWithSessions);

        /// <summary>
        /// Because of params, callers may pass one item id, several, or none.
        /// </summary>
        bool LockUserItem(int userId, params Guid[] itemIds);

        bool UnlockUserItem(int userId, params Guid[] itemIds);

        List<Guid> GetExpirableModuleItems(Guid moduleId, int userId);
    }
}
