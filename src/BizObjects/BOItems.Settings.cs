/*
 * Saves item rows, reads and replaces the settings attached to an item (education catalog
 * availability, excluded rating categories, recertification exclusions), and lists what an item is
 * assigned to, all through stored procedures. Each method builds its own SqlParameter list and
 * opens a DbAccess in a using block. It then either executes a procedure, treating any return
 * value other than 0 as a failure and throwing DatabaseException, or reads the first table of the
 * returned data set. The reading methods return an empty list, an empty dictionary or null instead
 * of throwing when the item id or the result table is missing. Only SaveItem can run inside a
 * caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems
    {
        /// <summary>
        /// Creates (<paramref name="itemId"/> null) or changes the item row of <paramref name="item"/>.
        /// </summary>
        /// <returns>The id of the saved item</returns>
        public static Guid? SaveItem(int? currentUserId, Guid mandatorId, Guid? itemId, Item item, int? version = null, SqlTransaction transaction = null)
        {
            // Kept in a constant so that the log message and the DatabaseException name the same
            // procedure that was executed.
            const string spName = "sp_SaveItem";

            // InputOutput direction: a null itemId goes in as DBNull, which is the create case,
            // and the value the procedure writes back is read after Execute to learn the saved id.
            var idParam = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = (object)itemId ?? DBNull.Value, Direction = ParameterDirection.InputOutput };
            // Nullable values are sent as DBNull, except for a few. A null RatingReminderWeeks is
            // sent as 0, a null CertificateId as Guid.Empty, and the flags and CertificationType
            // are converted to their numeric values.
            var parameters = new List<SqlParameter>
            {
                idParam,
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = (object)currentUserId ?? DBNull.Value },
                new SqlParameter("@version", SqlDbType.Int) { Value = (object)version ?? DBNull.Value },
                new SqlParameter("@learningContent", SqlDbType.NVarChar) { Value = (object)item.LearningContent ?? DBNull.Value },
                new SqlParameter("@tag", SqlDbType.NVarChar) { Value = (object)item.Tag ?? DBNull.Value },
                new SqlParameter("@tag2", SqlDbType.NVarChar) { Value = (object)item.Tag2 ?? DBNull.Value },
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)item.Title ?? DBNull.Value },
                new SqlParameter("@titleForLearners", SqlDbType.NVarChar) { Value = (object)item.TitleForLearners ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)item.Description ?? DBNull.Value },
                new SqlParameter("@itemType_id", SqlDbType.Int) { Value = item.ItemTypeId },
                new SqlParameter("@isExternal", SqlDbType.Int) { Value = item.IsExternal },
                new SqlParameter("@isVisibleInEducationCard", SqlDbType.Int) { Value = item.IsVisibleInEducationCard },
                new SqlParameter("@isAvailableForLearners", SqlDbType.Int) { Value = item.IsAvailableForLearners },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = item.LanguageId },
                new SqlParameter("@educationTime", SqlDbType.Int) { Value = item.EducationTime },
                new SqlParameter("@canRescore", SqlDbType.Int) { Value = item.CanRescore },
                new SqlParameter("@canRescoreAfterExpiration", SqlDbType.Int) { Value = item.CanRescoreAfterExpiration },
                new SqlParameter("@globalRight", SqlDbType.Int) { Value = item.RightGlobal },
                new SqlParameter("@isReadonly", SqlDbType.Int) { Value = item.IsReadonly },
                new SqlParameter("@isLinkGenerated", SqlDbType.Int) { Value = item.IsLinkGenerated },
                new SqlParameter("@isInfoLinkGenerated", SqlDbType.Int) { Value = item.IsInfoLinkGenerated },
                new SqlParameter("@image_file_id", SqlDbType.UniqueIdentifier) { Value = (object)item.ImageFileId ?? DBNull.Value },
                new SqlParameter("@isRateable", SqlDbType.TinyInt) { Value = item.IsRateable },
                new SqlParameter("@showRatingFromOthers", SqlDbType.TinyInt) { Value = item.ShowRatingFromOthers },
                new SqlParameter("@isAvailableForEduCatalog", SqlDbType.Bit) { Value = item.IsAvailableForEduCatalog },
                new SqlParameter("@isRestrictedByTargetGroup", SqlDbType.Bit) { Value = item.IsRestrictedByTargetGroup },
                new SqlParameter("@costs", SqlDbType.Decimal) { Value = (object)item.Costs ?? DBNull.Value },
                new SqlParameter("@cancellationPolicy", SqlDbType.NVarChar) { Value = (object)item.CancellationPolicy ?? DBNull.Value },
                new SqlParameter("@ratingReminderWeeks", SqlDbType.Int) { Value = item.RatingReminderWeeks ?? 0 },
                new SqlParameter("@requirements", SqlDbType.NVarChar) { Value = (object)item.Requirements ?? DBNull.Value },
                new SqlParameter("@maximumParticipants", SqlDbType.Int) { Value = (object)item.MaximumParticipants ?? DBNull.Value },
                new SqlParameter("@contact_id", SqlDbType.UniqueIdentifier) { Value = (object)item.ContactId ?? DBNull.Value },
                new SqlParameter("@certificate_id", SqlDbType.UniqueIdentifier) { Value = item.CertificateId ?? Guid.Empty },
                new SqlParameter("@learningType_id", SqlDbType.Int) { Value = (object)item.LearningTypeId ?? DBNull.Value },
                new SqlParameter("@overrideInitialMonths", SqlDbType.Int) { Value = (object)item.OverrideInitialMonths ?? DBNull.Value },
                new SqlParameter("@overrideSpanMonths", SqlDbType.Int) { Value = (object)item.OverrideSpanMonths ?? DBNull.Value },
                new SqlParameter("@overrideAlertSpanMonths", SqlDbType.Int) { Value = (object)item.OverrideAlertSpanMonths ?? DBNull.Value },
                new SqlParameter("@override2ndAlertSpanWeeks", SqlDbType.TinyInt) { Value = (object)item.Override2ndAlertSpanWeeks ?? DBNull.Value },
                new SqlParameter("@requalificationPeriodType", SqlDbType.Int) { Value = (object)item.RequalificationPeriodType ?? DBNull.Value },
                new SqlParameter("@newCreditPointsSpanMonths", SqlDbType.Int) { Value = (object)item.RequalificationSpanMonths ?? DBNull.Value },
                new SqlParameter("@certificationType", SqlDbType.Int) { Value = (int)item.CertificationType },
                new SqlParameter("@certYearlyInterval", SqlDbType.TinyInt) { Value = (object)item.CertYearlyInterval ?? DBNull.Value },
                new SqlParameter("@certYearlyStartYear", SqlDbType.SmallInt) { Value = (object)item.CertYearlyStartYear ?? DBNull.Value },
                new SqlParameter("@trainerInfo", SqlDbType.NVarChar) { Value = (object)item.TrainerInfo ?? DBNull.Value },
                new SqlParameter("@deleteAfterYears", SqlDbType.Int) { Value = (object)item.DeleteAfterYears ?? DBNull.Value },
            };

            // Only a positive OwnerId is passed. With an OwnerId of 0 or below, the procedure is
            // called without @owner_id at all.
            if (item.OwnerId > 0)
            {
                parameters.Add(new SqlParameter("@owner_id", SqlDbType.Int) { Value = item.OwnerId });
            }

            // When a transaction is given, the DbAccess is built on that transaction's connection
            // so that the save takes part in it. Otherwise a separate DbAccess is used.
            using (var db = transaction != null ? new DbAccess(transaction.Connection, transaction) : new DbAccess())
            {
                int result = db.Execute(spName, parameters);
                // Any non-zero return value counts as failure. The method throws before the output
                // id is read, so item.Id stays unchanged on error.
                if (result != 0)
                {
                    // itemId is logged as given, so it appears empty when a new item failed to be
                    // created.
                    log.ErrorFormat("{0} failed with return value {1} for item '{2}'", spName, result, itemId);
                    throw new DatabaseException(spName, result);
                }
            }

            // If the procedure left @id as DBNull, the passed itemId is used instead. For example,
            // a create call (itemId null) that gets no id back returns null and leaves item.Id
            // untouched.
            Guid? savedId = idParam.Value != DBNull.Value ? (Guid?)CommonHelper.GetGuid(idParam.Value) : itemId;
            if (savedId.HasValue)
            {
                // Writes the saved id back into the caller's Item, so after a create the same
                // object carries its new id.
                item.Id = savedId.Value;
            }
            return savedId;
        }

        /// <summary>
        /// True if no other item of the mandator has the tag <paramref name="tag"/>.
        /// </summary>
        public static bool IsUniqueItemTag(string tag, Guid itemId, Guid mandatorId)
        {
            // The item's own id is passed with the tag, so sp_CountItemsWithTag is given both
            // values to count against.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@tag", SqlDbType.NVarChar) { Value = tag },
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            };

            using (var db = new DbAccess())
            {
                // The tag is unique only when the scalar read through GetInt, with 0 as its
                // default argument, equals 0. Any count above 0 gives false.
                return CommonHelper.GetInt(db.ExecuteScalar("sp_CountItemsWithTag", parameters), 0) == 0;
            }
        }

        /// <summary>
        /// The target groups (id, title) the item is available to in the education catalog.
        /// </summary>
        public static Dictionary<int, string> GetAvailabilityTargetGroupsForEduCatalog(Guid? itemId)
        {
            var result = new Dictionary<int, string>();
            // Items not yet saved have no id, so an empty dictionary is returned without any
            // database call.
            if (!itemId.HasValue)
            {
                return result;
            }

            using (var db = new DbAccess())
            {
                // Uses the GetDataSetRows overload that returns the DataSet directly. A null
                // result or a result without tables leaves the dictionary empty.
                var dataSet = db.GetDataSetRows("sp_GetItemEduCatalogTargetGroups", new List<SqlParameter> { new SqlParameter("@item_id", itemId.Value) });
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        // Assigns through the indexer, so duplicate targetGroup_id rows do not
                        // throw; the title of the last such row wins. For example, rows (5,"A")
                        // and (5,"B") give {5:"B"}.
                        result[CommonHelper.GetInt(row["targetGroup_id"], 0)] = DbUtil.GetColumnValue<string>(row, "title");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The organisational units the item is available to in the education catalog.
        /// </summary>
        public static List<Guid> GetAvailabilityOrgUnitsForEduCatalog(Guid? itemId)
        {
            // Without an item id there is nothing to look up, so an empty list is returned instead
            // of null.
            if (!itemId.HasValue)
            {
                return new List<Guid>();
            }

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetItemEduCatalogOrganisationUnits", new List<SqlParameter> { new SqlParameter("@item_id", itemId.Value) });
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    // One Guid per row, in the order the procedure returns them. Duplicates are
                    // kept.
                    return dataSet.Tables[0].AsEnumerable().Select(row => CommonHelper.GetGuid(row["organisationUnit_id"])).ToList();
                }
            }
            // Reached when the data set is null or has no tables, so callers always get a list,
            // never null.
            return new List<Guid>();
        }

        /// <summary>
        /// Replaces the target groups and organisational units the item is available to in the education catalog.
        /// </summary>
        public static void SaveAvailabilityForEduCatalog(Guid? itemId, List<int> targetGroupIds, List<Guid> organisationUnitIds)
        {
            // With no item id the call silently does nothing. The availability can only be stored
            // once the item exists.
            if (!itemId.HasValue)
            {
                return;
            }

            // Null lists are sent as empty lists, so the procedure always receives both sets of
            // ids.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId.Value),
                DbUtil.Param("@targetGroupIds", targetGroupIds ?? new List<int>()),
                DbUtil.Param("@organisationUnitIds", organisationUnitIds ?? new List<Guid>())
            };

            using (var db = new DbAccess())
            {
                // Target groups and organisational units are passed in a single procedure call.
                int result = db.Execute("sp_SaveItemEduCatalogAvailability", parameters);
                // A non-zero return value is raised as DatabaseException, with the procedure name
                // repeated as a literal.
                if (result != 0)
                {
                    throw new DatabaseException("sp_SaveItemEduCatalogAvailability", result);
                }
            }
        }

        /// <summary>
        /// The rating categories excluded from the rating of the item.
        /// </summary>
        public static List<Guid> GetExcludedRatingCategories(Guid? itemId, int? languageId)
        {
            // Same guard as the other readers: an unsaved item has no excluded categories.
            if (!itemId.HasValue)
            {
                return new List<Guid>();
            }

            // A null languageId is sent as DBNull rather than defaulting to any language here.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId.Value),
                new SqlParameter("@language_id", SqlDbType.Int) { Value = (object)languageId ?? DBNull.Value }
            };

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetItemExcludedRatingCategories", parameters);
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    // Reads ratingCategory_id from each row of the first table and converts it
                    // with CommonHelper.GetGuid.
                    return dataSet.Tables[0].AsEnumerable().Select(row => CommonHelper.GetGuid(row["ratingCategory_id"])).ToList();
                }
            }
            return new List<Guid>();
        }

        /// <summary>
        /// Replaces the rating categories excluded from the rating of the item.
        /// </summary>
        public static void SaveExcludedRatingCategories(Guid? itemId, List<Guid> ratingCategoryIds)
        {
            // Nothing is saved without an item id, and no error is raised.
            if (!itemId.HasValue)
            {
                return;
            }

            // A null category list is sent as an empty list.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId.Value),
                DbUtil.Param("@ratingCategoryIds", ratingCategoryIds ?? new List<Guid>())
            };

            using (var db = new DbAccess())
            {
                // Any return value other than 0 is treated as failure and thrown.
                int result = db.Execute("sp_SaveItemExcludedRatingCategories", parameters);
                if (result != 0)
                {
                    throw new DatabaseException("sp_SaveItemExcludedRatingCategories", result);
                }
            }
        }

        /// <summary>
        /// Excludes the target groups from the recertification of the item.
        /// </summary>
        public static void ApplyRecertificationExcludedTargetGroups(Guid itemId, List<int> targetGroupIds)
        {
            // itemId is a non-nullable Guid here, so unlike the catalog and rating methods there
            // is no early return; a null target group list is sent as empty.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                DbUtil.Param("@targetGroupIds", targetGroupIds ?? new List<int>())
            };

            using (var db = new DbAccess())
            {
                // A non-zero return value from sp_ApplyRecertificationExcludedTargetGroups is
                // thrown as DatabaseException.
                int result = db.Execute("sp_ApplyRecertificationExcludedTargetGroups", parameters);
                if (result != 0)
                {
                    throw new DatabaseException("sp_ApplyRecertificationExcludedTargetGroups", result);
                }
            }
        }

        /// <summary>
        /// Takes the target groups off the recertification exclusions of the item.
        /// </summary>
        public static void RemoveRecertificationExcludedTargetGroups(Guid itemId, List<int> targetGroupIds)
        {
            // Same parameter shape as ApplyRecertificationExcludedTargetGroups; only the procedure
            // differs.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                DbUtil.Param("@targetGroupIds", targetGroupIds ?? new List<int>())
            };

            using (var db = new DbAccess())
            {
                // A non-zero return value from sp_RemoveRecertificationExcludedTargetGroups is
                // thrown as DatabaseException.
                int result = db.Execute("sp_RemoveRecertificationExcludedTargetGroups", parameters);
                if (result != 0)
                {
                    throw new DatabaseException("sp_RemoveRecertificationExcludedTargetGroups", result);
                }
            }
        }

        /// <summary>
        /// The modules (id, title) the item is assigned to.
        /// </summary>
        public static DataTable GetAllAssignedModules(Guid itemId, Mandator mandator)
        {
            // The mandator's CombineModules flag is sent as 1 or 0, next to its id.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                new SqlParameter("@mandator_id", mandator.Id),
                new SqlParameter("@combineModules", mandator.CombineModules ? 1 : 0)
            };

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetItemAssignedModules", parameters);
                // Returns the first table, or null when the data set is null or has no tables, so
                // callers must check for null. The DataTable stays usable after the DbAccess is
                // disposed.
                return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
        }

        /// <summary>
        /// The education offers (id, title) the item is assigned to.
        /// </summary>
        public static DataTable GetAssignedEduOffers(Guid itemId, Mandator mandator, AppUser currentUser)
        {
            // The language comes from the current user and the default language from the mandator,
            // so both objects must be non-null.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                new SqlParameter("@mandator_id", mandator.Id),
                new SqlParameter("@language_id", currentUser.LanguageId),
                new SqlParameter("@defaultLanguage_id", mandator.DefaultLanguageId)
            };

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetItemAssignedEduOffers", parameters);
                // Returns null, not an empty table, when no table came back.
                return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
        }

        /// <summary>
        /// The topic areas (id, title) of the education catalog the item is assigned to.
        /// </summary>
        public static DataTable GetItemAssignedTopicAreasForEduCatalog(Guid itemId, Guid mandatorId, int languageId, int defaultLanguageId)
        {
            // Unlike GetAssignedEduOffers, the caller passes the mandator and both language ids
            // directly.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                new SqlParameter("@mandator_id", mandatorId),
                new SqlParameter("@language_id", languageId),
                new SqlParameter("@defaultLanguage_id", defaultLanguageId)
            };

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetItemAssignedTopicAreas", parameters);
                // Returns null, not an empty table, when the data set is null or has no tables.
                return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
        }
    }
}
