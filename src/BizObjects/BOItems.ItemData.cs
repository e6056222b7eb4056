/*
 * Reads and writes item data on SQL Server through stored procedures and one scalar SQL function,
 * using both the DbAccess wrapper with SqlParameter lists and Dapper on its own connections.
 * CreateTempVersion sends an item's fields to a procedure and takes the new version number back
 * through an input/output parameter, and RemoveTempVersion deletes such a version through
 * DbVersionData. The lookup methods return the first DataRow, the first DataTable, a scalar or a
 * list of org unit nodes, and several return null or a default value when nothing comes back.
 * GetStatusMessage turns a numeric progress status and an item type into a label through a
 * resource lookup that the caller supplies. The only state shared across calls is the static
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;
using Dapper;
using Newtonsoft.Json;
using Veldabex.Core.DTO;
using Veldabex.Core;
using Veldabex.Core.Enums;
using log4net;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : IItemData
    {
        /// <summary>
        /// Static logger shared by all instances. CreateTempVersion and ExecuteForItem write to it
        /// before they return a failed Result.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOItems));

        /// <summary>
        /// Sends every field of the item to sp_CreateItemTempVersion and returns the same item
        /// instance with Version overwritten by the procedure's output. A SqlException is logged
        /// and returned as Result.Fail, and so is a non-zero result from db.Execute. Exceptions of
        /// any other type are not caught here and reach the caller.
        /// </summary>
        public Result<Item> CreateTempVersion(Item item, int currentUserId)
        {
            string SpName = "sp_CreateItemTempVersion";
            // Held in its own variable as well as in the list because it is InputOutput. After
            // execution its Value holds whatever the procedure wrote back, and that value is read
            // once the connection block has ended.
            var version = new SqlParameter("version", SqlDbType.Int) { Value = item.Version, Direction = ParameterDirection.InputOutput };
            var Params = new List<SqlParameter>
            {
                new SqlParameter("id", SqlDbType.UniqueIdentifier){Value = item.Id},
                new SqlParameter("mandator_id", SqlDbType.UniqueIdentifier){Value = item.MandatorId},
                new SqlParameter("learningContent", SqlDbType.NVarChar){Value = item.LearningContent},
                new SqlParameter("tag", SqlDbType.NVarChar){Value = item.Tag},
                new SqlParameter("tag2", SqlDbType.NVarChar){Value = item.Tag2},
                new SqlParameter("title", SqlDbType.NVarChar) {Value = item.Title},
                new SqlParameter("titleForLearners", SqlDbType.NVarChar){Value = item.TitleForLearners},
                new SqlParameter("description", SqlDbType.NVarChar){Value = item.Description},
                new SqlParameter("itemType_id", SqlDbType.Int){Value = item.ItemTypeId},
                new SqlParameter("isExternal", SqlDbType.Int){Value = item.IsExternal},
                new SqlParameter("isVisibleInEducationCard", SqlDbType.Int){Value = item.IsVisibleInEducationCard},
                new SqlParameter("isAvailableForLearners", SqlDbType.Int){Value = item.IsAvailableForLearners},
                new SqlParameter("language_id", SqlDbType.Int){Value = item.LanguageId},
                new SqlParameter("educationTime", SqlDbType.Int){Value = item.EducationTime},
                new SqlParameter("canRescore", SqlDbType.Int){Value = item.CanRescore },
                new SqlParameter("canRescoreAfterExpiration", SqlDbType.Int){Value = item.CanRescoreAfterExpiration },
                new SqlParameter("globalRight", SqlDbType.Int){Value = item.RightGlobal},
                new SqlParameter("isReadonly", SqlDbType.Int){Value = item.IsReadonly},
                new SqlParameter("isLinkGenerated", SqlDbType.Int){Value = item.IsLinkGenerated},
                new SqlParameter("isInfoLinkGenerated", SqlDbType.Int){Value = item.IsInfoLinkGenerated},
                new SqlParameter("image_file_id", SqlDbType.UniqueIdentifier){Value = item.ImageFileId},
                new SqlParameter("current_user_id", SqlDbType.Int){Value = currentUserId},
                new SqlParameter("isRateable", SqlDbType.TinyInt){Value = item.IsRateable },
                new SqlParameter("showRatingFromOthers", SqlDbType.TinyInt){Value = item.ShowRatingFromOthers },
                new SqlParameter("@isAvailableForEduCatalog", SqlDbType.Bit) { Value = item.IsAvailableForEduCatalog },
                new SqlParameter("@isRestrictedByTargetGroup", SqlDbType.Bit) { Value = item.IsRestrictedByTargetGroup },
                new SqlParameter("@costs", SqlDbType.Decimal) { Value = item.Costs },
                new SqlParameter("@cancellationPolicy", SqlDbType.NVarChar) { Value = item.CancellationPolicy },
                new SqlParameter("@ratingReminderWeeks", SqlDbType.Int) { Value = item.RatingReminderWeeks ?? 0 },
                new SqlParameter("@requirements", SqlDbType.NVarChar) { Value = item.Requirements },
                new SqlParameter("@contact_id", SqlDbType.UniqueIdentifier) { Value = item.ContactId },
                new SqlParameter("@firstReminderVariantTemplate_id", SqlDbType.UniqueIdentifier) { Value = item.FirstReminderVariantTemplateId },
                new SqlParameter("@isPermissionRequired", SqlDbType.Bit) { Value = item.IsPermissionRequired },
                new SqlParameter("@managerFirstReminderNotificationVariant_id", SqlDbType.UniqueIdentifier) { Value = item.ManagerFirstReminderNotificationVariantId },
                new SqlParameter("@managerFirstReminderNotificationRecipients", SqlDbType.Int) { Value = item.ManagerFirstReminderNotificationRecipients },
                new SqlParameter("@secondReminderVariantTemplate_id", SqlDbType.UniqueIdentifier) { Value = item.SecondReminderVariantTemplateId },
                new SqlParameter("@managerSecondReminderNotificationVariant_id", SqlDbType.UniqueIdentifier) { Value = item.ManagerSecondReminderNotificationVariantId },
                new SqlParameter("@managerSecondReminderNotificationRecipients", SqlDbType.Int) { Value = item.ManagerSecondReminderNotificationRecipients },
                new SqlParameter("@expirationReminderVariantTemplate_id", SqlDbType.UniqueIdentifier) { Value = item.ExpirationReminderVariantTemplateId },
                new SqlParameter("@beginReminderVariantTemplate_id", SqlDbType.UniqueIdentifier) { Value = item.BeginReminderVariantTemplateId },
                new SqlParameter("@maximumParticipants", SqlDbType.Int) { Value = item.MaximumParticipants },
                new SqlParameter("@contentOwner", SqlDbType.NVarChar) { Value = item.ContentOwner },
                new SqlParameter("@infoUrl", SqlDbType.NVarChar, 2048) { Value = item.InfoUrl },
                version
            };

            if (item.CertificateId != null)//for document and video item types we allow for empty GUID (there are no certificates for such item types)
            {
                Params.Add(new SqlParameter("@certificate_id", SqlDbType.UniqueIdentifier) { Value = item.CertificateId.Value });
            }
            else
            {
                // A null CertificateId is sent as Guid.Empty rather than left out, so
                // @certificate_id is always part of the call, unlike the optional parameters that
                // follow.
                Params.Add(new SqlParameter("@certificate_id", SqlDbType.UniqueIdentifier) { Value = Guid.Empty });
            }
            // From here on, each nullable field adds its parameter only when it has a value. When
            // the field is null the parameter is missing from the call, and the procedure decides
            // what happens.
            if (item.LearningTypeId != null)
            {
                Params.Add(new SqlParameter("learningType_id", SqlDbType.Int) { Value = item.LearningTypeId.Value });
            }
            if (item.OverrideInitialMonths != null)
            {
                Params.Add(new SqlParameter("overrideInitialMonths", SqlDbType.Int) { Value = item.OverrideInitialMonths.Value });
            }
            if (item.OverrideSpanMonths != null)
            {
                Params.Add(new SqlParameter("overrideSpanMonths", SqlDbType.Int) { Value = item.OverrideSpanMonths.Value });
            }
            if (item.OverrideAlertSpanMonths != null)
            {
                Params.Add(new SqlParameter("overrideAlertSpanMonths", SqlDbType.Int) { Value = item.OverrideAlertSpanMonths.Value });
            }
            if (item.Override2ndAlertSpanWeeks != null)
            {
                Params.Add(new SqlParameter("override2ndAlertSpanWeeks", SqlDbType.TinyInt) { Value = item.Override2ndAlertSpanWeeks.Value });
            }
            if(item.RequalificationPeriodType != null)
            {
                Params.Add(new SqlParameter("requalificationPeriodType", SqlDbType.Int) {Value = item.RequalificationPeriodType.Value});
            }
            if (item.RequalificationSpanMonths != null)
            {
                // The value of RequalificationSpanMonths goes out under the parameter name
                // newCreditPointsSpanMonths.
                Params.Add(new SqlParameter("newCreditPointsSpanMonths", SqlDbType.Int) { Value = item.RequalificationSpanMonths.Value });
            }
            // CertificationType.None counts as absent and sends nothing. Any other enum value is
            // sent as its int.
            if (item.CertificationType != CertificationType.None)
            {
                Params.Add(new SqlParameter("@certificationType", SqlDbType.Int) { Value = (int)item.CertificationType });
            }
            if (item.CertYearlyInterval != null)
            {
                Params.Add(new SqlParameter("@certYearlyInterval", SqlDbType.TinyInt) { Value = item.CertYearlyInterval });
            }
            if (item.CertYearlyStartYear != null)
            {
                Params.Add(new SqlParameter("@certYearlyStartYear", SqlDbType.SmallInt) { Value = item.CertYearlyStartYear });
            }
            // The owner is only sent when OwnerId is positive, so 0 or a negative id leaves the
            // parameter out.
            if (item.OwnerId > 0)
            {
                Params.Add(new SqlParameter("owner_id", SqlDbType.Int) { Value = item.OwnerId });
            }
            if (item.TrainerInfo != null)
            {
                Params.Add(new SqlParameter("trainerInfo", SqlDbType.NVarChar) { Value = item.TrainerInfo });
            }
            if (item.DeleteAfterYears != null)
            {
                Params.Add(new SqlParameter("@deleteAfterYears", SqlDbType.Int) { Value = item.DeleteAfterYears.Value });
            }

            using (var db = new DbAccess())
            {
                int result;
                try
                {
                    // The call succeeds only if db.Execute returns exactly 0. Any other int is
                    // turned into a failure below.
                    result = db.Execute(SpName, Params);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception executing " + SpName + " " + ex);
                    return Result.Fail<Item>($"SqlException occurred calling {SpName}, check the log for details.");
                }
                // On this failure path item.Version is not updated, even if the procedure has
                // already written to the output parameter.
                if (result != 0)
                {
                    return Result.Fail<Item>($"Call to {SpName} failed with return value {result}");
                }
            }

            // If the procedure leaves the output as NULL, item.Version keeps the value that was
            // sent in. Otherwise the value is parsed from its string form, so a value of 4 becomes
            // Version = 4.
            if (version.Value != DBNull.Value)
            {
                item.Version = int.Parse(version.Value.ToString());
            }
            return Result.Ok(item);
        }

        /// <summary>
        /// Returns only the Success flag of DbVersionData.DeleteTempVersion, called with the table
        /// "tblItems" and key column "id". Any error message in that result is dropped.
        /// </summary>
        public bool RemoveTempVersion(Guid id, int version)
        {
            var result = DbVersionData.DeleteTempVersion(id, version, "tblItems", "id");
            return result.Success;
        }

        /// <summary>
        /// Delegates to ExecuteForItem, which passes the item id as the procedure's only parameter.
        /// </summary>
        public Result ResetItemRequalification(Guid itemId)
        {
            return ExecuteForItem("sp_ResetItemRequalification", itemId);
        }

        /// <summary>
        /// Same pattern as ResetItemRequalification, with a different procedure.
        /// </summary>
        public Result ClearCalendarYearlyNotificationDates(Guid itemId)
        {
            return ExecuteForItem("sp_ClearCalendarYearlyNotificationDates", itemId);
        }

        /// <summary>
        /// Runs the named stored procedure with one parameter, Id, taken from the anonymous object
        /// by Dapper. An exception thrown while executing is logged together with the parameters
        /// serialized to JSON, and the same message comes back in a failed Result. cnn.Open sits
        /// outside the try block, so an exception from opening the connection propagates to the
        /// caller.
        /// </summary>
        private static Result ExecuteForItem(string procName, Guid itemId)
        {
            var arguments = new
            {
                Id = itemId
            };

            using (IDbConnection cnn = new SqlConnection(Database.SqlConnString))
            {
                cnn.Open();
                try
                {
                    cnn.Execute(procName, arguments, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);
                }
                catch (Exception ex)
                {
                    var errorMsg = $"Failed call to '{procName}' with params {JsonConvert.SerializeObject(arguments)}";
                    log.Error(errorMsg, ex);
                    return Result.Fail(errorMsg);
                }
            }
            return Result.Ok();
        }

        /// <summary>
        /// Convenience overload that uses the user's ResourceString as the lookup for resource
        /// keys.
        /// </summary>
        public static string GetStatusMessage(int status, ItemType itemType, AppUser appUser)
        {
            return GetStatusMessage(status, itemType, appUser.ResourceString);
        }

        /// <summary>
        /// The result starts as an empty string, and only the matched cases replace it. For
        /// example, Theme with status Wrong falls to the default branch and returns the Incomplete
        /// label. Test with any status other than NotAttempted, Right or Wrong, Training with any
        /// status other than Right, and any type that is not listed all return "".
        /// </summary>
        public static string GetStatusMessage(int status, ItemType ItemType, Func<string, string> resourceLookup)
        {
            string result = "";

            switch (ItemType)
            {
                case ItemType.Test:
                    // Only three statuses are mapped here and there is no default, so any other
                    // status leaves the result empty.
                    switch (status)
                    {
                        case (int)StatusProgress.NotAttempted:
                            result = resourceLookup("AdminTool.State.NotAttempted");

                            break;

                        case (int)StatusProgress.Right:
                            result = resourceLookup("AdminTool.State.Correct");
                            break;

                        case (int)StatusProgress.Wrong:
                            result = resourceLookup("AdminTool.State.Wrong");
                            break;
                    }
                    break;

                case ItemType.Theme:
                    switch (status)
                    {
                        case (int)StatusProgress.NotAttempted:
                            result = resourceLookup("AdminTool.State.NotAttempted");
                            break;

                        case (int)StatusProgress.Right:
                            result = resourceLookup("AdminTool.State.Completed");
                            break;

                        // Covers every status except NotAttempted and Right, including Wrong.
                        default:
                            result = resourceLookup("AdminTool.State.Incomplete");
                            break;
                    }
                    break;

                case ItemType.Training:
                    // Only Right produces the participated label. Every other status gives an
                    // empty string rather than a negative label.
                    result = status == (int)StatusProgress.Right ? resourceLookup("AdminTool.Inhalt.Trainings.Status.S90_PARTICIPATED") : "";
                    break;

                case ItemType.Document:
                    // Document always yields one of two labels, with Right mapping to Called and
                    // every other status to NotCalled.
                    result = status == (int)StatusProgress.Right ? resourceLookup("AdminTool.State.Called") : resourceLookup("AdminTool.State.NotCalled");
                    break;
                // Modules have three outcomes: Right gives Successful, NotAttempted gives
                // NotAttempted, and every other status gives Incomplete.
                case ItemType.Module:
                    if (status == (int)StatusProgress.Right)
                    {
                        result = resourceLookup("AdminTool.State.Successful");
                    }
                    else if (status == (int)StatusProgress.NotAttempted)
                    {
                        result = resourceLookup("AdminTool.State.NotAttempted");
                    }
                    else
                    {
                        result = resourceLookup("AdminTool.State.Incomplete");
                    }
                    break;
                case ItemType.Poll:
                    result = status == (int)StatusProgress.Right ? resourceLookup("AdminTool.Inhalt.Polls.Status.S80_FINISHED") : "";
                    break;
                case ItemType.Video:
                    result = status == (int)StatusProgress.Right ? resourceLookup("AdminTool.State.Successful") : resourceLookup("AdminTool.State.Incomplete");
                    break;
                // These types, like any unlisted type, deliberately leave the result empty.
                case ItemType.Forum:
                case ItemType.DataExchangeArea:
                case ItemType.Link:
                case ItemType.TrainingTitle:
                    break;
                default:
                    break;
            }
            return result;
        }

        public DataRow ItemInfos(Guid id, int? userId, Guid? module_id, Guid? eduOffer_id, int? version)
        {
            var Params = new List<SqlParameter>();
            Params.Add(new SqlParameter("@item_id", id));

            if (userId.HasValue)
                Params.Add(new SqlParameter("@user_id", userId.Value));

            if (module_id.HasValue)
                Params.Add(new SqlParameter("@module_id", module_id.Value));

            if (eduOffer_id.HasValue)
                Params.Add(new SqlParameter("@eduOffer_id", eduOffer_id.Value));

            if (version.HasValue)
                Params.Add(new SqlParameter("@version", version.Value));

            DbAccess db = new DbAccess();
            try
            {
                var dsItemInfo = db.GetDataSetRows("sp_GetItemInfo", Params);

                // Only the first row is used, and any further rows returned by the procedure are
                // ignored.
                if (dsItemInfo.Tables[0].Rows.Count > 0)
                {
                    return dsItemInfo.Tables[0].Rows[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Dapper always sends both parameters, so a missing version goes out as NULL rather than
        /// being left out as in ItemInfos. Returns the first string, or null when there are no
        /// rows.
        /// </summary>
        public static string GetItemTitle(Guid item_id, int? version = null)
        {
            var Params = new DynamicParameters();
            Params.AddDynamicParams(new
            {
                item_id,
                version
            });
            using (IDbConnection cnn = new SqlConnection(Database.SqlConnString))
            {
                cnn.Open();
                return cnn.Query<string>("sp_GetItemTitle", Params, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Because the query is typed as non-nullable Guid, FirstOrDefault gives Guid.Empty when no
        /// row comes back. The result is therefore never null, even though the return type allows
        /// it.
        /// </summary>
        public static Guid? GetItemMandatorId(Guid item_id, int? version = null)
        {
            var Params = new DynamicParameters();
            Params.AddDynamicParams(new
            {
                item_id,
                version
            });
            using (IDbConnection cnn = new SqlConnection(Database.SqlConnString))
            {
                cnn.Open();
                return cnn.Query<Guid>("sp_GetItemMandator", Params, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Wraps the notification types in a table-valued parameter of type dbo.typeIntList with
        /// one column named value, then calls the scalar function fn_IsItemNotified. If no types
        /// are passed, an empty table is sent. If the query returns no row, the result is false.
        /// </summary>
        public static bool IsItemNotified(Guid item_id, params UserNotificationType[] notificationTypes)
        {
            using (IDbConnection cnn = new SqlConnection(Database.SqlConnString))
            {
                cnn.Open();
                const string sql = "SELECT dbo.fn_IsItemNotified(@item_id, @notificationTypes)";
                var param = new
                {
                    item_id,
                    notificationTypes = notificationTypes.Cast<int>().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList")
                };
                return cnn.Query<bool>(sql, param, commandTimeout: Database.CommandTimeout, commandType: CommandType.Text).FirstOrDefault();

            }
        }

        public static DataRow ItemInfoCertification(Guid id, int? version, int userId)
        {
            var Params = new List<SqlParameter>();
            Params.Add(new SqlParameter("@item_id", id));
            Params.Add(new SqlParameter("@user_id", userId));
            if (version.HasValue)
                Params.Add(new SqlParameter("@version", version.Value));

            DbAccess db = new DbAccess();
            try
            {
                var dsItemInfo = db.GetDataSetRows("sp_GetItemInfoCertification", Params);

                if (dsItemInfo.Tables[0].Rows.Count > 0)
                {
                    return dsItemInfo.Tables[0].Rows[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Returns the first table of the result set, which can have zero rows. The connection is
        /// closed in finally.
        /// </summary>
        public static DataTable GetTrainingAgendaEntriesInfo(Guid item_id)
        {
            DbAccess db = new DbAccess();
            var Params = new List<SqlParameter>();
            Params.Add(new SqlParameter("@item_id", item_id));
            try
            {
                var dsInfo = db.GetDataSetRows("sp_GetTrainingAgendaEntriesInfo", Params);

                var dsInfoTbl = dsInfo.Tables[0];
                if (dsInfoTbl != null)
                {
                    return dsInfoTbl;
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// The user id list is turned into a parameter by DbUtil.Param, and the first result table
        /// is returned.
        /// </summary>
        public static DataTable GetItemBookingRequestOrgUnits(Guid itemId, List<int> userIds)
        {
            var db = new DbAccess();
            var paramList = new List<SqlParameter>
            {
                new SqlParameter("@item_id", itemId),
                DbUtil.Param("@user_ids", userIds)
            };
            try
            {
                var dsInfoTbl = db.GetDataSetRows("sp_GetItemBookingRequestOrgUnits", paramList).Tables[0];
                if (dsInfoTbl != null)
                {
                    return dsInfoTbl;
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Sends the dictionary's keys as a dbo.typeGuidList table parameter along with the
        /// mandator id, then copies each returned node into an OrgUnitPermissionNode. Assigned
        /// nodes take their Right from the dictionary by node Id, and unassigned nodes get null. If
        /// a node is marked assigned but its Id is not a key in the dictionary, the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static List<OrgUnitPermissionNode> GetItemOrgUnitsAndPermissionsTree(Dictionary<Guid, Right> orgUnitsPermissions, Guid mandatorId)
        {
            var orgUnitsPermissionTree = new List<OrgUnitPermissionNode>();
            var parms = new DynamicParameters(new
            {
                guidList = orgUnitsPermissions.Keys.ConvertToDataTable("value").AsTableValuedParameter("dbo.typeGuidList"),
                mandatorId
            });
            using (var cnn = Database.CreateConnection())
            {
                cnn.Open();
                var output = cnn.Query<OrgUnitNode>("sp_GetOrgUnitsInfo", parms, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                // ToList reads all rows into memory before the loop runs, while the connection is
                // still open.
                foreach(var result in output.ToList())
                {
                    orgUnitsPermissionTree.Add(new OrgUnitPermissionNode
                    {
                        Id = result.Id,
                        ParentId = result.ParentId,
                        Title = result.Title,
                        NodeType = result.NodeType,
                        IsAssigned = result.IsAssigned,
                        OrganisationUnitPermission = result.IsAssigned ? orgUnitsPermissions[result.Id] : (Right?)null
                    });
                }
                return orgUnitsPermissionTree;
            }
        }

        /// <summary>
        /// Dapper maps the procedure's columns straight onto OrgUnitPermissionNode by name, without
        /// the dictionary lookup used in GetItemOrgUnitsAndPermissionsTree.
        /// </summary>
        public static List<OrgUnitPermissionNode> GetDefaultItemOrgUnitsAndPermissionsTree(int ownerId, int defaultOUPermission)
        {
            var parms = new DynamicParameters(new { ownerId, defaultOUPermission });
            using (var cnn = Database.CreateConnection())
            {
                cnn.Open();
                return cnn.Query<OrgUnitPermissionNode>("sp_GetDefaultItemOrgUnitsAndPermissionsTree", parms, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();
            }
        }
    }
}
