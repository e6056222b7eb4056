using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Deletion.Database;
using Veldabex.BizObjects.Deletion.Interfaces;
using Veldabex.BizObjects.StatusDeletion.Interfaces;
using Veldabex.BizObjects.StatusDeletion.Items;
using Veldabex.Core;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.StatusDeletion
{
    /// <summary>
    /// Pre-deletes, physically deletes or restores one user status in the database,
    /// with the entry actions of the status' item type.
    /// </summary>
    [ComVisible(true)]
    public class DBStatusDeletionManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DBStatusDeletionManager));

        public enum ActionType
        {
            PreDeletion,
            Deletion,
            Restore
        }

        private readonly StatusContextData _data;
        private readonly ActionType _actionType;

        public DBStatusDeletionManager(StatusContextData data, ActionType actionType)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            _data = data;
            _actionType = actionType;
        }

        public Result Execute()
        {
            IStatusActions statusActions = GetStatusActions(_data);
            List<IEntryAction<string>> actions;
            switch (_actionType)
            {
                case ActionType.PreDeletion:
                    actions = statusActions.PreDeleteActions();
                    break;
                case ActionType.Deletion:
                    actions = statusActions.DeleteActions();
                    break;
                case ActionType.Restore:
                    actions = statusActions.RestoreActions();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("actionType", _actionType, null);
            }

            log.DebugFormat("{0} of status {1} (item {2}, user {3}): {4} actions", _actionType, _data.StatusId, _data.ItemId, _data.OriginalUserId, actions.Count);
            return new DbEntryActionExecutor(_data.ToParameters()).Execute(actions);
        }

        /// <summary>
        /// The actions of an item type: external items have only a status, tests (polls, feedbacks) have test sessions,
        /// themes have theme sessions and SCORM data; the other item types have a status like external items.
        /// </summary>
        private static IStatusActions GetStatusActions(StatusContextData data)
        {
            if (data.IsExternal)
                return new DBExternalItemStatusActions();

            switch (data.ItemType)
            {
                case ItemType.Theme:
                    return new DBThemeStatusActions();
                case ItemType.Test:
                case ItemType.Poll:
                case ItemType.Feedback:
                    return new DBTestStatusActions();
                default:
                    return new DBExternalItemStatusActions();
            }
        }
    }
}
