/*
 * Keeps an editable chat object in memory, tracks its changes and syncs it with Microsoft Teams.
 * Loading first fills the base title, description and modification data from the object store. It
 * then reads the Teams chat id, the web URL and the assigned target group ids from the chat
 * tables. Each mutator calls ChangeDetected only when the value really changes, and the bool
 * result tells whether it did. Saving writes the object first, because the chat row and the target
 * group links need its id. It then syncs members with Teams when the chat is new or its groups
 * changed, and renames the Teams chat when an existing chat's title changed.
 */
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.MsTeams;
using Veldabex.Core;
using Veldabex.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELRODOR.Utils;
using System.Collections.ObjectModel;
using Veldabex.Core.Enums;
using System.ComponentModel.DataAnnotations;
using Veldabex.BizObjects.Authorization;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    using System.Runtime.InteropServices;

    [Serializable]
    [ComVisible(true)]
    public class ChatModel : ObjectModel
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ChatModel));

        /// <summary>
        /// Ids of the target groups linked to the chat. They are exposed only read-only, so changes
        /// go through the methods below and get flagged.
        /// </summary>
        private List<int> _assignedTargetGroups = new List<int>();

        private string _teamsChatId = string.Empty;
        private string _webURL = string.Empty;

        public ChatModel(int? version = null)
        {
            Version = version;
        }

        public string TeamsChatId
        {
            get => _teamsChatId;
            set
            {
                if (_teamsChatId != value)
                {
                    _teamsChatId = value;
                    ChangeDetected();
                }
            }
        }
        public string WebURL
        {
            get => _webURL;
            set
            {
                if (value != _webURL)
                {
                    _webURL = value;
                    ChangeDetected();
                }
            }
        }

        public ReadOnlyCollection<int> AssignedTargetGroups => _assignedTargetGroups.AsReadOnly();

        public bool ClearTargetGroups()
        {
            if (_assignedTargetGroups.Any())
            {
                _assignedTargetGroups.Clear();

                ChangeDetected();

                return true;
            }

            return false;
        }

        public bool AddTargetGroup(int targetGroupId)
        {
            // Ids that are already present are ignored, and the method returns false.
            if (_assignedTargetGroups.Contains(targetGroupId) == false)
            {
                _assignedTargetGroups.Add(targetGroupId);

                ChangeDetected();

                return true;
            }

            return false;
        }

        public bool RemoveTargetGroup(int targetGroupId)
        {
            if (_assignedTargetGroups.Contains(targetGroupId))
            {
                _assignedTargetGroups.Remove(targetGroupId);

                ChangeDetected();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies the input before comparing, so later changes to the caller's sequence don't reach
        /// the model. Example: if the groups are [1, 2] and [1, 2] is passed,
        /// ValueEquality.AreListsEqual finds them equal, so the method returns false and flags
        /// nothing.
        /// </summary>
        public bool ReplaceTargetGroups(IEnumerable<int> targetGroups)
        {
            var newAssignedTargetGroups = new List<int>(targetGroups);
            if (ValueEquality.AreListsEqual(newAssignedTargetGroups, _assignedTargetGroups) == false)
            {
                _assignedTargetGroups = newAssignedTargetGroups;

                ChangeDetected();

                return true;
            }

            return false;
        }

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (Id == null)
            {
                log.Warn("ChatModel LoadDataFromDatabase() called when Id is null");
                return;
            }


            var row = BOObjects.GetObject(Id.Value, Version);
            if (row == null)
            {
                log.WarnFormat("Failed to retrieve Chat for Id '{0}' when calling LoadFromDatabase.", Id.Value);
                return;
            }

            Title = row["Title"].ToString();
            TitleForLearners = row["titleForLearnersAdmin"].ToString();
            Description = row["Description"].ToString();
            ModifiedData = new ModifiedData(row);
            

            // Teams details are written straight to the fields, which skips change tracking. An
            // empty value keeps whatever the field already holds.
            var chatDetails = BOChats.GetChatIdAndWebURL(Id.Value);

            if (!string.IsNullOrEmpty(chatDetails.Item1))
                _teamsChatId = chatDetails.Item1;

            if (!string.IsNullOrEmpty(chatDetails.Item2))
                _webURL = chatDetails.Item2;


            // Cleared first so a reload doesn't add to the groups of an earlier load. A null table
            // yields no groups, and each row's id is read with 0 passed as the fallback.
            _assignedTargetGroups.Clear();
            var dt = BOChats.SelectTargetGroups(Id.Value);
            var assignedTargetGroups = dt == null
                ? new List<int>()
                : dt.AsEnumerable()
                    .Select(targetGroupRow => DbUtil.GetColumnValue(targetGroupRow, "id", 0))
                    .ToList();

            _assignedTargetGroups.AddRange(assignedTargetGroups);
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            var isNew = !Id.HasValue;

            var id = Id;
            // For a new chat, id is null and ChangeObject hands the generated id back through ref.
            // The new version comes back through out.
            BOObjects.ChangeObject(BOObjects.ObjectType.Chat, ref id, currentUser.MandantId, Title, TitleForLearners, Description, currentUser, out int version);
            Id = id;
            Version = version;
            
            BOChats.SaveChat(Id.Value, TeamsChatId, WebURL);
            BOChats.SaveAssignedTargetGroups(Id.Value, AssignedTargetGroups);

            var originalModel = _originalModel as ChatModel;
            // For a new chat originalModel may be null. The isNew test comes first and
            // short-circuits before originalModel is dereferenced.
            if (isNew || !ValueEquality.AreEnumerablesEqual(originalModel.AssignedTargetGroups, AssignedTargetGroups))
            {
                var result = new ChatManager().TrySynchWithMSTeams(currentUser, new List<ChatModel>() { this });
                if (result.Failure)
                {
                    log.Error(string.Format("Could not update Chat members for Veldabex chat ID '{0}'. Returned error '{1}'",
                        Id.Value,
                        result.Error));
                }

                // Writes the chat row again when the chat is new or its Teams chat id differs from
                // the original. This stores a changed id on this model, such as one set during the
                // sync that received it.
                if (isNew || originalModel.TeamsChatId != TeamsChatId)
                {
                    BOChats.SaveChat(Id.Value, TeamsChatId, WebURL);
                }
            }

            // The topic is renamed only for existing chats. Sync and rename failures are logged,
            // not thrown, so the database save stands either way.
            if (!isNew)
            {
                if(originalModel?.Title != Title)
                {
                    var updateChatTopicMessage = new MsTeamsChatValidator().TryUpdatingChat(currentUser, TeamsChatId, Title);

                    updateChatTopicMessage.OnFailure(
                        failure => log.Error(string.Format("Could not update Chat Topic on MS Teams for chat ID '{0}'. Returned error '{1}'",
                            TeamsChatId,
                            failure.Error)));
                }
            }
        }
    }
}
