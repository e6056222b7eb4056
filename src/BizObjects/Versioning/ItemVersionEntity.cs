/*
 * Versions the shared item row behind documents and links; both coordinators pass their document
 * or link model here as the item model. The modified and original models are mapped to item DTOs
 * and compared with ItemComparer.DataComparer. A temp version tagged with the current user id is
 * created when the item is new or differs. After a successful write a rollback is registered, and
 * for existing items post-commit actions may be queued on the commit manager to reset
 * requalification or clear calendar-yearly notification dates.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Versioning
{
    [ComVisible(true)]
    public class ItemVersionEntity : IVersionEntity
    {
        private readonly IItemData _dataAccess;
        private readonly VersionCommitManager _commitManager;
        private readonly ItemModel _originalModel;
        private readonly ItemModel _modifiedModel;
        private readonly Guid _mandatorId;
        private readonly int _currentUserId;
        private VersionCommitInfo _commitInfo;
        public VersionCommitInfo CommitInfo => _commitInfo;

        public ItemVersionEntity(IItemData dataAccess, VersionCommitManager commitManager, ItemModel originalModel, ItemModel modifiedModel, Guid mandatorId, int userId)
        {
            _dataAccess = dataAccess;
            _commitManager = commitManager;
            _originalModel = originalModel;
            _modifiedModel = modifiedModel;
            _mandatorId = mandatorId;
            _currentUserId = userId;
            _commitInfo = new VersionCommitInfo("tblItems", "id", false, false, false);
        }

        public Core.Result<bool> SaveVersionIfModified()
        {
            if (!_modifiedModel.Id.HasValue || _modifiedModel.Id.Value == Guid.Empty)
                throw new Exception("modifiedModel must have a valid Id");

            // A missing original model and one without an Id both count as new; new items never
            // queue post-commit actions.
            bool isNew = _originalModel == null || !_originalModel.Id.HasValue;

            var modifiedModelResult = ItemMapper.MapViewToDto(_modifiedModel, _mandatorId);
            if (modifiedModelResult.Failure)
                throw new Exception($"Failed to map modified item model. {modifiedModelResult.Error}");

            var modifiedItem = modifiedModelResult.Value;
            Core.DTO.Item originalItem = null;

            if (!isNew)
            {
                var originalModelResult = ItemMapper.MapViewToDto(_originalModel, _mandatorId);
                if (originalModelResult.Failure)
                    throw new Exception($"Failed to map original item model. {originalModelResult.Error}");

                originalItem = originalModelResult.Value;
            }

            var isModified = isNew || !ItemComparer.DataComparer.Equals(originalItem, modifiedItem);
            if (isNew || isModified)
            {
                if (modifiedModelResult.Failure)
                    return Core.Result.Fail(false, $"Failed to map modified item model. {modifiedModelResult.Error}");

                var itemVersionResult = _dataAccess.CreateTempVersion(modifiedModelResult.Value, _currentUserId);
                if (itemVersionResult.Failure)
                {
                    // Rollback is called on the shared manager before the data-layer error is
                    // returned.
                    _commitManager.Rollback();
                    return Core.Result.Fail(false, itemVersionResult.Error);
                }

                _commitManager.AddRollback(_commitInfo.TableName, () => _dataAccess.RemoveTempVersion(itemVersionResult.Value.Id, itemVersionResult.Value.Version));

                if (!isNew)
                {
                    // Queued only when a requalification period type was removed, i.e. the
                    // original has one and the modified has none; setting or changing one queues
                    // nothing. The lambda is only passed to the manager here, not run.
                    if (_originalModel.RequalificationPeriodType != null && _modifiedModel.RequalificationPeriodType == null)
                    {
                        _commitManager.AddPostCommitAction(() => _dataAccess.ResetItemRequalification(_modifiedModel.Id.Value));
                    }
                }

                if (!isNew)
                {
                    var certificationTypeChanged = _originalModel.CertificationType != _modifiedModel.CertificationType;
                    var certYearlyIntervalChanged = (int?)_originalModel.CertYearlyInterval != (int?)_modifiedModel.CertYearlyInterval;

                    // True when the new type is None or FixInterval.
                    var otherIntervalType = _modifiedModel.CertificationType == CertificationType.None ||
                                            _modifiedModel.CertificationType == CertificationType.FixInterval;

                    var calendarYearlyType = _originalModel.CertificationType == CertificationType.CalendarYearlyRecurrent ||
                                             _originalModel.CertificationType == CertificationType.CalendarYearlyOnce;

                    var calendarYearlyCertTypeChanged = _modifiedModel.CertificationType == CertificationType.CalendarYearlyRecurrent ||
                                                      _modifiedModel.CertificationType == CertificationType.CalendarYearlyOnce;

                    // True when the item was calendar-yearly, is still calendar-yearly (recurrent
                    // or once, in either direction), and the yearly interval differs when compared
                    // as nullable ints.
                    var calendarYearlyOnlyDayMonthChanged = calendarYearlyType && calendarYearlyCertTypeChanged && certYearlyIntervalChanged;

                    // For example, CalendarYearlyOnce to FixInterval makes the first clause true,
                    // so the dates are cleared. CalendarYearlyRecurrent to CalendarYearlyOnce with
                    // the same interval makes both clauses false, so nothing is queued.
                    if ((calendarYearlyType && certificationTypeChanged && otherIntervalType) || calendarYearlyOnlyDayMonthChanged)
                    {
                        _commitManager.AddPostCommitAction(() => _dataAccess.ClearCalendarYearlyNotificationDates(_modifiedModel.Id.Value));
                    }
                }
                return Core.Result.Ok(true);
            }

            return Core.Result.Ok(false);
        }
    }
}
