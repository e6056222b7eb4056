/*
 * Holds a qualification: its minimum times, period lengths and beginning, code key, target groups,
 * exchanger flags keyed by code key, assigned items and mail-template notifications.
 * LoadDataFromDatabase requires Id and fills all of these from several queries, clearing or
 * replacing the collections as it goes. HasChanged and the save path compare this object with
 * _originalModel. SaveDataToDatabase assigns an Id to a new qualification, commits a version, logs
 * the action and resets the exchangers when the period rules change. It then logs item additions
 * and removals, writes the exchangers, and diffs notifications by Id to insert, update and delete
 * them, logging each kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Versioning.Qualifications;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class QualificationModel : ObjectModel
    {
        private readonly List<int> _assignedTargetGroups = new List<int>();
        /// <summary>
        /// Keys compare case-insensitively under the invariant culture, so 'AB' and 'ab' name the
        /// same exchanger both in SetExchanger and on load.
        /// </summary>
        private readonly Dictionary<string, bool> _exchangers = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

        private int _minTime;
        private int _minTimeYearly;
        private int _qualificationPeriodMonths;
        private int _rollingPeriodMonths;
        private bool _saveEducationTimeFromTransitionalYear;
        private bool _userQualificationPeriodsStarted;
        private BOQualifications.QualificationPeriodBeginning _qualificationPeriodBeginning;
        private string _codeKey;

        public QualificationModel()
        {
            Type = BOObjects.ObjectType.Qualification;
        }

        public int MinTime
        {
            get => _minTime;
            set => _minTime = TrackChange(value, _minTime);
        }

        public int MinTimeYearly
        {
            get => _minTimeYearly;
            set => _minTimeYearly = TrackChange(value, _minTimeYearly);
        }

        public int QualificationPeriodMonths
        {
            get => _qualificationPeriodMonths;
            set => _qualificationPeriodMonths = TrackChange(value, _qualificationPeriodMonths);
        }

        public int RollingPeriodMonths
        {
            get => _rollingPeriodMonths;
            set => _rollingPeriodMonths = TrackChange(value, _rollingPeriodMonths);
        }

        public List<int> AssignedTargetGroups => _assignedTargetGroups;

        public BOQualifications.QualificationPeriodBeginning QualificationPeriodBeginning
        {
            get => _qualificationPeriodBeginning;
            set => _qualificationPeriodBeginning = (BOQualifications.QualificationPeriodBeginning)TrackChange((int)value, (int)_qualificationPeriodBeginning);
        }

        [NotViewEquatable]
        public bool PeriodBeginningChanged => _originalModel is QualificationModel originalModel && originalModel.QualificationPeriodBeginning != QualificationPeriodBeginning;

        public bool SaveEducationTimeFromTransitionalYear
        {
            get => _saveEducationTimeFromTransitionalYear;
            // Assigned directly rather than through TrackChange, as is
            // UserQualificationPeriodsStarted below.
            set => _saveEducationTimeFromTransitionalYear = value;
        }

        public bool UserQualificationPeriodsStarted
        {
            get => _userQualificationPeriodsStarted;
            set => _userQualificationPeriodsStarted = value;
        }

        public string CodeKey
        {
            get => _codeKey;
            set => _codeKey = TrackChange(value, _codeKey);
        }

        public Dictionary<string, bool> Exchangers => _exchangers;

        public void SetExchanger(string codekey, bool isActive)
        {
            // A null codekey makes ContainsKey throw ArgumentNullException. An existing key is
            // overwritten only when its flag differs, and a missing key is added; for example
            // SetExchanger("x", true) on {"X": false} flips the existing entry to true without
            // adding a second key.
            bool containsKey = _exchangers.ContainsKey(codekey);

            if (containsKey && _exchangers[codekey] != isActive)
            {
                _exchangers[codekey] = isActive;
            }
            else if (!containsKey)
            {
                _exchangers.Add(codekey, isActive);
            }
        }

        private List<QualificationNotificationModel> _qualificationNotifications = new List<QualificationNotificationModel>();

        public void SortNotifications()
        {
            // Notifications without a date sort as DateTime.MaxValue, so they come after all dated
            // ones, and ties are ordered by LastModifiedDate. The field is replaced with a new
            // list, so a reference taken earlier from QualificationNotifications keeps pointing at
            // the old, unsorted list.
            _qualificationNotifications = _qualificationNotifications.OrderBy(n => n.NotificationDate ?? DateTime.MaxValue).ThenBy(n => n.LastModifiedDate).ToList();
        }

        public List<QualificationNotificationModel> QualificationNotifications => _qualificationNotifications;

        public override bool HasChanged
        {
            get
            {
                // A base-level change returns true without running the comparer; otherwise the
                // view comparer decides, with original null whenever _originalModel is not a
                // QualificationModel.
                if (base.HasChanged)
                {
                    return true;
                }

                var original = _originalModel as QualificationModel;
                return !QualificationComparer.ViewComparer.Equals(original, this);
            }
        }

        private Dictionary<Guid, string> _itemsAssigned = new Dictionary<Guid, string>();

        public Dictionary<Guid, string> ItemsAssigned => _itemsAssigned;

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            if (!Id.HasValue)
            {
                throw new InvalidOperationException("The Id property must be set before calling LoadDataFromDatabase");
            }

            var row = BOQualifications.Select(Id.Value);

            // The shared object columns are mapped first, then the qualification-specific columns
            // are assigned through the tracked setters below.
            BOObjects.MapRowToObject(row, this);

            MinTime = DbUtil.GetColumnValue(row, "minTime", 0);
            MinTimeYearly = DbUtil.GetColumnValue(row, "minTimeYearly", 0);
            QualificationPeriodMonths = DbUtil.GetColumnValue(row, "periodDurationMonths", 0);
            RollingPeriodMonths = DbUtil.GetColumnValue(row, "periodStepMonths", 0);
            // Must be assigned before the next statement and before the exchanger query, because
            // both read it.
            QualificationPeriodBeginning = (BOQualifications.QualificationPeriodBeginning)DbUtil.GetColumnValue<byte>(row, "periodBeginning", 0);
            // The stored flag counts only when the period begins in the following year: a row with
            // FollowingYear and a stored 0 gives false, while any other beginning gives true
            // whatever the column holds.
            SaveEducationTimeFromTransitionalYear = QualificationPeriodBeginning == BOQualifications.QualificationPeriodBeginning.FollowingYear ? 
                                                   Convert.ToBoolean(DbUtil.GetColumnValue<byte>(row, "saveEducationTimeFromTransitionalYear", 0)) : 
                                                   true;
            UserQualificationPeriodsStarted = Convert.ToBoolean(DbUtil.GetColumnValue<int>(row, "userQualificationPeriodsStarted", 0));

            CodeKey = DbUtil.GetColumnValue<string>(row, "referenceKey");

            // Cleared before refilling so that repeated loads do not pile up target groups.
            _assignedTargetGroups.Clear();

            var targetGroupTable = BOQualifications.SelectTargetGroups(Id.Value);

            foreach (DataRow tgRow in targetGroupTable.Rows)
            {
                _assignedTargetGroups.Add(DbUtil.GetColumnValue(tgRow, "id", 0));
            }

            _exchangers.Clear();
            // Add throws on a duplicate code key, and because keys ignore case, two rows that
            // differ only in case also collide.
            foreach (DataRow exchangerRow in BOExchanger.GetExchangers(currentUser.Mandator, Id.Value, QualificationPeriodBeginning).Rows)
            {
                _exchangers.Add(DbUtil.GetColumnValue<string>(exchangerRow, "codeKey"), DbUtil.GetColumnValue<bool>(exchangerRow, "isActive"));
            }

            DataTable dtItemAssigns = BOQualifications.SelectItems(Id.Value);
            // When the query yields null the previous ItemsAssigned dictionary is kept as it is;
            // otherwise it is replaced, and ToDictionary throws if an item id repeats.
            if (dtItemAssigns != null)
            {
                _itemsAssigned = dtItemAssigns.AsEnumerable()
                    .Select(x => new KeyValuePair<Guid, string>(x.Field<Guid>("id"), x.Field<string>("title")))
                    .ToDictionary(x => x.Key, x => x.Value);
            }

            _qualificationNotifications.Clear();

            var notifications = BOQualifications.GetNotifications(Id.Value, GetQualificationEndDate());
            foreach (QualificationNotification notification in notifications)
            {
                _qualificationNotifications.Add(Mapper.DTO.QualificationNotificationMapper.MapDtoToView(notification).Value);
            }
        }

        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            string logDescription;
            EnumAction logAction;

            if (!Id.HasValue)
            {
                logDescription = $"Qualification '{Title}' created";
                logAction = EnumAction.ActNewQualification;

                // generate the Id first before populating QualificationId to the notifications
                // so that SavetoDatabase method can create/remove/update the notifications 
                Id = Guid.NewGuid();

                MandatorId = currentUser.MandantId;

                QualificationNotifications.ForEach(item => item.QualificationId = Id.Value);
            }
            else
            {
                logDescription = $"Qualification '{Title}' changed";
                logAction = EnumAction.ActEditQualification;
            }

            // Null whenever _originalModel is not a QualificationModel, and in that case the
            // exchanger reset and the item logging below are skipped.
            var originalModel = _originalModel as QualificationModel;

            var versioningCoordinator = new QualificationsVersioningCoordinator(
                new BOQualifications(),
                ObjectData,
                new Versioning.VersionCommitManager(new DataAccess.DbVersionData()));

            // A failed commit throws before the log entry, the exchanger update and the
            // notification save below are reached.
            var commitVersionResult = versioningCoordinator.SaveVersion(originalModel, this, currentUser.Mandator.Id, currentUser.UserId, newVersion: false);
            if (commitVersionResult.Failure)
            {
                throw new Exception("Error saving the version details for Qualification");
            }

            currentUser.LogAction(logAction, logDescription, logObjectId: Id);

            // If the qualification is no longer a "gut beraten" qualification period or its period beginning
            // has changed => Reset the exchanger list and uncheck the checkboxes
            if (originalModel != null)
            {
                // Keys are kept but every flag becomes false, so {"A": true, "B": false} turns
                // into {"A": false, "B": false}; the keys are copied with ToList before the loop
                // assigns through the indexer.
                if ((BOQualifications.IsGutBeratenQualificationPeriod(originalModel) && !BOQualifications.IsGutBeratenQualificationPeriod(this))
                    || (originalModel.QualificationPeriodBeginning != QualificationPeriodBeginning))
                {
                    foreach (string keyExchanger in this.Exchangers.Keys.ToList())
                    {
                        this.Exchangers[keyExchanger] = false;
                    }
                }
            }

            // Log if Items changed
            if (originalModel != null && !ValueEquality.AreListsEqual(originalModel.ItemsAssigned.Keys.ToList(), ItemsAssigned.Keys.ToList(), false))
            {
                // Item ids are compared as set differences: ids found only in the original are
                // logged as removed with their original titles, and ids found only now are logged
                // as added with their current titles. For example, originals {a,b} and current
                // {b,c} log a as removed and c as added.
                var deletedItems = originalModel.ItemsAssigned.Keys.ToList().Except(ItemsAssigned.Keys.ToList());
                if (deletedItems.Any())
                {
                    currentUser.LogAction(EnumAction.ActRemovedItemFromQualification
                        , $"Removed item(s): {string.Join(",", originalModel.ItemsAssigned.Where(pair => deletedItems.Contains(pair.Key)).Select(pair => pair.Value))}. In qualification {Title}."
                        , logObjectId: Id.Value);
                }

                var addedItems = ItemsAssigned.Keys.ToList().Except(originalModel.ItemsAssigned.Keys.ToList());
                if (addedItems.Any())
                {
                    currentUser.LogAction(EnumAction.ActAddedItemToQualification
                        , $"Assigned item(s): {string.Join(",", ItemsAssigned.Where(pair => addedItems.Contains(pair.Key)).Select(pair => pair.Value))}. In qualification {Title}."
                        , logObjectId: Id.Value);
                }
            }

            // The exchangers, including any reset above, are written only when HasChanged reports
            // a change.
            if (HasChanged)
            {
                BOQualifications.UpdateExchangers(currentUser, Id.Value, QualificationPeriodBeginning, this.Exchangers);
            }

            // A missing original gives an empty list, so every current notification is then
            // treated as an insert.
            List<QualificationNotificationModel> originalNotifications = originalModel != null ? originalModel.QualificationNotifications : new List<QualificationNotificationModel>();

            if (!ValueEquality.AreListsEqual(QualificationNotifications, originalNotifications, QualificationNotificationComparer.ViewComparer, false))
            {
                // Something changed in the notification list => Save them
                SaveNotifications(originalNotifications, currentUser);
            }
        }

        private void SaveNotifications(List<QualificationNotificationModel> originalNotifications, AppUser currentUser)
        {
            // Notifications are matched by Id. Current ones with no original Id are inserts, those
            // whose original differs under the view comparer are updates, and originals whose Id
            // is gone are deletes; unchanged notifications fall into none of the three.
            List<QualificationNotificationModel> notificationsToInsert = QualificationNotifications.Where(current => !originalNotifications.Any(original => original.Id == current.Id)).ToList();
            List<QualificationNotificationModel> notificationsToUpdate = QualificationNotifications.Where(current => originalNotifications.Any(original => original.Id == current.Id && !QualificationNotificationComparer.ViewComparer.Equals(original, current))).ToList();
            List<QualificationNotificationModel> notificationsToDelete = originalNotifications.Where(original => !QualificationNotifications.Any(current => current.Id == original.Id)).ToList();

            // SAVE TO DATABASE
            BOQualifications.SaveNotifications(currentUser, notificationsToInsert, notificationsToUpdate, notificationsToDelete);

            // get the notifications where a NotificationDate was added
            List<QualificationNotificationModel> notificationsWithNotificationDate = notificationsToInsert.Where(n => n.NotificationDate.HasValue).ToList().Union(notificationsToUpdate.Where(nu => originalNotifications.Any(n => n.Id == nu.Id && !(n.NotificationDate == nu.NotificationDate))).ToList()).ToList();
            // get the existing notifications where the MailTemplate was changed
            List<QualificationNotificationModel> notificationsWithMailTemplate = QualificationNotifications.Where(current => originalNotifications.Any(original => original.Id == current.Id && original.MailTemplateId != current.MailTemplateId)).ToList();

            // DO THE LOGGING
            LogActionForAssignedNotifications(currentUser, notificationsToInsert.Union(notificationsWithMailTemplate).ToList());
            // Covers inserts that carry a date and updates whose date differs from the original in
            // any way, including a date cleared to null, which is then logged with an empty date.
            LogActionSetNotificationDate(currentUser, notificationsWithNotificationDate);
            // Deleted notifications come from the original list, so their logged template names
            // are those they had before the change.
            LogActionForRemovedNotification(currentUser, notificationsToDelete);
        }

        /// <summary>
        /// Receives the inserts together with existing notifications whose MailTemplateId changed,
        /// so a template swap is logged as a new assignment.
        /// </summary>
        private void LogActionForAssignedNotifications(AppUser currentUser, List<QualificationNotificationModel> notifications)
        {
            foreach (QualificationNotificationModel notification in notifications)
            {
                string actionDescription = $"Mailtemplate '{notification.GetMailTemplateNameForActionLog(currentUser)}' was assigned to qualification '{Title}'.";

                currentUser.LogAction(EnumAction.ActMailTemplateAssignedToQualification, actionDescription, logObjectId: Id.Value);
            }
        }

        private void LogActionSetNotificationDate(AppUser currentUser, List<QualificationNotificationModel> notifications)
        {
            foreach (QualificationNotificationModel notification in notifications)
            {
                string actionDescription = $"Notification date was set '{notification.NotificationDate}' for mailtemplate '{notification.GetMailTemplateNameForActionLog(currentUser)}' in qualification '{Title}'.";

                currentUser.LogAction(EnumAction.ActNotificationDateSetForQualificationMailTemplate, actionDescription, logObjectId: Id.Value);
            }
        }

        private void LogActionForRemovedNotification(AppUser currentUser, List<QualificationNotificationModel> notifications)
        {
            foreach (QualificationNotificationModel notification in notifications)
            {
                string actionDescription = $"Mailtemplate '{notification.GetMailTemplateNameForActionLog(currentUser)}' was removed from qualification '{Title}'";

                currentUser.LogAction(EnumAction.ActMailTemplateRemovedFromQualification, actionDescription, logObjectId: Id.Value);
            }
        }

        public override List<ValidationResult> Validate(ValidationContext validationContext, Mandator mandator)
        {
            var validationResults = new List<ValidationResult>();

            // Base validation runs first, and a null or empty CodeKey appends one more result to
            // its list.
            validationResults = base.Validate(validationContext, mandator);

            if (string.IsNullOrEmpty(CodeKey))
            {
                validationResults.Add(InvalidResult("AdminQualificationInfo.CodeKeyMissing", "AdminTool.General.Caption.Codekey", mandator));
            }

            return validationResults;
        }

        /// <summary>
        /// Current year End date for notifications => last day of current year (December)
        /// </summary>
        private DateTime GetQualificationEndDate()
        {
            // Uses the local clock and yields midnight at the start of December 31, not the end of
            // that day.
            return new DateTime(DateTime.Now.Year, 12, 31);
        }
    }
}
