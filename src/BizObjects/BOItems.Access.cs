/*
 * Item data access against stored procedures, mostly read-only. Each method opens its own
 * connection, through Dapper on Database.CreateConnection or through DbAccess, and maps the result
 * into dictionaries, id lists, rows or flags. The lock and unlock calls return a success flag from
 * an output parameter. GetBlockedItemReasons builds on GetBlockingReasons and turns its flags into
 * lock icons with tooltips and optional links. Most methods let exceptions propagate. The lock
 * calls, GetItemMailRecipientData and GetBlockingReasons log failures and return false or a failed
 * Result instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Dapper;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.UI.ViewModel;
using Tabs = Veldabex.Web.UI.ViewModel.Tabs;
using Veldabex.Web.ViewModel;
using Veldabex.Web.ViewModel.DTO;

namespace Veldabex.BizObjects;

public sealed partial class BOItems : IItemData
{
    public static Dictionary<Guid, string> AssignedTopicAreaFilter(int userId, int languageId, int fallbackLanguageId)
    {
        using IDbConnection dbConnection = Database.CreateConnection();
        dbConnection.Open();
        // The query is buffered and materialised before the connection is disposed, so the rows
        // stay readable after the using scope ends.
        List<dynamic> source = dbConnection.Query("sp_FiltersUserTopicAreas", new {
            userId = userId,
            languageId = languageId,
            fallbackLyngugeId = fallbackLanguageId
        }, null, buffered: true, Database.CommandTimeout, CommandType.StoredProcedure).ToList();
        // Each row's id is converted through its string form into a Guid and mapped to
        // titleForLearner. A duplicate id in the result makes ToDictionary throw.
        return source.ToDictionary((dynamic row) => new Guid(row.id.ToString()), (dynamic row) => (string)row.titleForLearner);
    }

    public static Result<MailRecipient> GetItemMailRecipientData(IItemBookingContext bookingContext)
    {
        string storedProcedure = "sp_GetItemMailRecipientData";
        using SqlConnection dbConnection = Database.CreateConnection();
        dbConnection.Open();
        try
        {
            // The single user id is wrapped in a list and sent as a dbo.typeIntList table-valued
            // parameter. QueryFirstOrDefault yields null inside a successful Result when no row
            // comes back.
            return Result.Ok(dbConnection.QueryFirstOrDefault<MailRecipient>(storedProcedure, new
            {
                userIdsToNotify = new List<int> { bookingContext.UserId }.ConvertToDataTable().AsTableValuedParameter("dbo.typeIntList")
            }, null, Database.CommandTimeout, CommandType.StoredProcedure));
        }
        catch (SqlException ex)
        {
            string error = $"SQL Exception occurred when executing '{storedProcedure}'";
            log.Error(error, ex);
            return Result.Fail<MailRecipient>(error);
        }
    }

    public static DataRow GetEduCatalogItemInfo(Guid item_id, int? version, int? user_id)
    {
        DbAccess dbAccess = new DbAccess();
        List<SqlParameter> list = new List<SqlParameter>();
        list.Add(new SqlParameter("@item_id", item_id));
        // Optional parameters are added only when they have a value, so the procedure sees them as
        // not supplied rather than as NULL.
        if (version.HasValue)
        {
            list.Add(new SqlParameter("@version", version));
        }

        if (user_id.HasValue)
        {
            list.Add(new SqlParameter("@user_id", user_id));
        }

        try
        {
            DataTable dataTable = dbAccess.GetDataSetRows("sp_GetEduCatalogItemInfo", list).Tables[0];
            // Anything other than exactly one row, whether zero or several, ends in the null
            // return below.
            if (dataTable != null && dataTable.Rows.Count == 1)
            {
                return dataTable.Rows[0];
            }
        }
        finally
        {
            // DbAccess is closed even when the query throws, so the connection is not left open.
            dbAccess.CloseConnection();
        }

        return null;
    }

    public static string GetTagTemplateForItems(AppUser currentUser, ItemType itemType, string titleTag)
    {
        string text = currentUser.Mandator.ResourceString("AdminTool.MailTemplates.Lists.ItemType." + itemType);
        // Without a configured pattern the method returns null. With one, each placeholder is
        // filled in turn.
        if (!string.IsNullOrEmpty(currentUser.Mandator.ItemAutoTagPattern))
        {
            // The title is cut to 24 characters: a 30-character title keeps its first 24, and a
            // 24-character one stays whole. titleTag must be non-null here or Length throws.
            // {nnnn} becomes a literal percent sign.
            return currentUser.Mandator.ItemAutoTagPattern.Replace("{currentYear}", DateTime.Now.Year.ToString()).Replace("{itemType}", text)
                .Replace("{itemTitleMax24}", (titleTag.Length < 25) ? titleTag : titleTag.Substring(0, 24))
                .Replace("{nnnn}", "%");
        }

        return null;
    }

    public static List<int> GetAllUsersIdsAvailableForTraining(Guid trainingId)
    {
        using IDbConnection dbConnection = Database.CreateConnection();
        dbConnection.Open();
        string sql = "sp_GetAllUsersIdsAvailableForTraining";
        // Ids are returned in the order the procedure yields them. An empty result gives an empty
        // list, never null.
        return (from id in dbConnection.Query<int>(sql, new {
            trainingId = trainingId
        }, null, buffered: true, Database.CommandTimeout, CommandType.StoredProcedure)
            select id).ToList();
    }

    public static List<int> GetAllUsersIdsAvailableForItem(Guid itemId)
    {
        using IDbConnection dbConnection = Database.CreateConnection();
        dbConnection.Open();
        string sql = "sp_GetAllUsersIdsAvailableForItem";
        return (from id in dbConnection.Query<int>(sql, new {
            itemId = itemId
        }, null, buffered: true, Database.CommandTimeout, CommandType.StoredProcedure)
            select id).ToList();
    }

    public static bool LockUserItem(int userId, params Guid[] itemIds)
    {
        // Uses a default lock timeout of 1000 milliseconds.
        return LockUserItem(userId, 1000, itemIds);
    }

    public static bool LockUserItem(int userId, int lockTimeoutMilliseconds, params Guid[] itemIds)
    {
        try
        {
            // Item ids travel as a dbo.typeGuidList table-valued parameter, so one call covers any
            // number of items.
            DynamicParameters dynamicParameters = new DynamicParameters(new
            {
                userId = userId,
                lockTimeout = lockTimeoutMilliseconds,
                itemIds = itemIds.ToList().ConvertToDataTable().AsTableValuedParameter("dbo.typeGuidList")
            });
            // The procedure reports the outcome through this output parameter, which is read back
            // after Execute.
            dynamicParameters.Add("@succeeded", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            using IDbConnection dbConnection = Database.CreateConnection();
            dbConnection.Open();
            dbConnection.Execute("sp_LockUserItemCreate", dynamicParameters, null, Database.CommandTimeout, CommandType.StoredProcedure);
            return dynamicParameters.Get<bool>("@succeeded");
        }
        catch (Exception exception)
        {
            log.Error(exception);
        }

        return false;
    }

    public static bool UnlockUserItem(int userId, params Guid[] itemIds)
    {
        try
        {
            DynamicParameters dynamicParameters = new DynamicParameters(new
            {
                userId = userId,
                itemIds = itemIds.ToList().ConvertToDataTable().AsTableValuedParameter("dbo.typeGuidList")
            });
            // Mirrors LockUserItem: the output flag tells whether the delete succeeded, and
            // exceptions are logged and end in false.
            dynamicParameters.Add("@succeeded", dbType: DbType.Boolean, direction: ParameterDirection.Output);
            using IDbConnection dbConnection = Database.CreateConnection();
            dbConnection.Open();
            dbConnection.Execute("sp_LockUserItemDelete", dynamicParameters, null, Database.CommandTimeout, CommandType.StoredProcedure);
            return dynamicParameters.Get<bool>("@succeeded");
        }
        catch (Exception exception)
        {
            log.Error(exception);
        }

        return false;
    }

    public static bool IsItemBlocked(Guid itemId, ItemType itemType, int userId, Guid? moduleId = null, Guid? eduOfferId = null)
    {
        DynamicParameters dynamicParameters = new DynamicParameters(new { userId, itemId, itemType = (int)itemType, moduleId, eduOfferId });
        // The procedure's RETURN value is captured here rather than a result set.
        dynamicParameters.Add("@return", dbType: DbType.Int32, direction: ParameterDirection.ReturnValue);
        using IDbConnection dbConnection = Database.CreateConnection();
        dbConnection.Open();
        dbConnection.Execute("sp_IsItemBlocked", dynamicParameters, null, Database.CommandTimeout, CommandType.StoredProcedure);
        var returnValue = dynamicParameters.Get<int?>("@return");
        // Any value other than 0 counts as blocked, and a null return also compares unequal to 0.
        // So 0 is the only value that yields false.
        return returnValue != 0;
    }

    public static bool IsWbtOrDocumentConnectedAndNotBlockedForUser(int userId, Guid itemId)
    {
        List<SqlParameter> parameters = new List<SqlParameter>(1)
        {
            new SqlParameter("@UserId", userId),
            new SqlParameter("@ItemId", itemId)
        };

        DbAccess dbAccess = new DbAccess();

        try
        {
            int count = dbAccess.Execute("sp_IsItemConnectedAndNotBlockedForUser", parameters);
            // True only when the count reported by Execute is exactly 1. Any other count gives
            // false.
            return count == 1;
        }
        finally
        {
            dbAccess.CloseConnection();
        }
    }

    public static Result<BlockingReasons> GetBlockingReasons(int userId, Guid itemId, Guid? moduleId = null, Guid? eduOfferId = null)
    {
        try
        {
            using IDbConnection dbConnection = Database.CreateConnection();
            dbConnection.Open();

            var list = dbConnection.Query<BlockingReasons>("sp_GetBlockedItemReasons", new { userId, itemId, moduleId, eduOfferId },
                commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure, buffered: true);

            // Single throws when the procedure returns no row or more than one. The catch turns
            // that into a failed Result carrying the exception message.
            return Result.Ok(list.Single());
        }
        catch (Exception e)
        {
            log.Error("Unhandled exception querying sp_GetBlockedItemReasons: ", e);
            return Result.Fail<BlockingReasons>(e.Message);
        }
    }

    public static List<BlockedIcon> GetBlockedItemReasons(Guid itemId, Guid? moduleId, IAppUser user, string urlRoot, Uri requestUrl, Func<string, string> resourceString, Guid? eduOfferId = null)
    {
        var result = GetBlockingReasons(user.UserId, itemId, moduleId, eduOfferId);

        // On a failed lookup the caller gets null rather than an empty list, so callers must
        // distinguish the two.
        if (result.Failure)
        {
            log.Error("Failed to retrieve blocking reasons: '" + result.Error + "'");
            return null;
        }

        var blockingReasons = result.Value;

        var blockedReason = new List<BlockedIcon>();

        // One link to the item is generated up front, limited to info and direct link types. Later
        // reasons append module and tab query parameters to it.
        var linkGen =
                LinkerFactory.CreateGenerator(
                        new LinkSpecification(ItemLinkType.Info, ItemLinkType.Direct) //Only show info and direct links
                        {
                            LinkedObjectId = itemId,
                            LinkedObjectType = (LinkedObjectType)blockingReasons.ItemType,
                        },
                        BOMandator.GetMandator(user.MandantId), user, requestUrl, urlRoot)
                    .GenerateLink();

        var hasOverride = false;

        // Values 1, 2 and 3 pick the requalification, recertification or combined tooltip. Each
        // sets hasOverride.
        if (blockingReasons.isBlockedByModuleReadyForVoluntaryOverride == 1 /*voluntary*/)
        {
            hasOverride = true;
            var reason = new BlockedIcon()
            {
                ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.Requalification.Tooltip"),
                CssClass = "LD_Sprite_IconLock Conditions Precondition"
            };
            blockedReason.Add(reason);
        }
        if (blockingReasons.isBlockedByModuleReadyForVoluntaryOverride == 2 /*voluntary*/)
        {
            hasOverride = true;
            var reason = new BlockedIcon()
            {
                ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.Recertification.Tooltip"),
                CssClass = "LD_Sprite_IconLock Conditions Precondition"
            };
            blockedReason.Add(reason);
        }
        if (blockingReasons.isBlockedByModuleReadyForVoluntaryOverride == 3 /*voluntary*/)
        {
            hasOverride = true;
            var reason = new BlockedIcon()
            {
                ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.RequalificationAndRecertification.Tooltip"),
                CssClass = "LD_Sprite_IconLock Conditions Precondition"
            };
            blockedReason.Add(reason);
        }

        // The tooltip depends on whether the blocked item is itself a module or an item inside a
        // module.
        if (blockingReasons.isModuleBlockedByPrecondition == 1)
        {
            hasOverride = true;
            blockedReason.Add(new BlockedIcon { ToolTip = resourceString(blockingReasons.ItemType == ItemType.Module ? "LearnerDesktop.Content.BlockedModule.Precondition" : "LearnerDesktop.Content.BlockedItem.ModulePrecondition"), CssClass = "LD_Sprite_IconLock Conditions Precondition" });
        }

        // Time-restriction tooltips use the module wording when moduleId is given and the search
        // wording otherwise. The same pattern applies below.
        if (blockingReasons.isBlockedByModuleTimeRestriction)
        {
            hasOverride = true;
            blockedReason.Add(new BlockedIcon { ToolTip = resourceString((moduleId != null) ? "LearnerDesktop.Content.BlockedItem.TimeRestriction" : "LearnerDesktop.Content.Search.BlockedItem.TimeRestriction"), CssClass = "LD_Sprite_IconLock Conditions TimeRestriction" });
        }

        // Item-level reasons are added only when no module-level reason above was found. For
        // example, a module time restriction hides an item precondition.
        if (hasOverride == false)
        {
            if (blockingReasons.isBlockedByItemPrecondition)
            {
                // A navigation URL to the prerequisites tab is built only when moduleId is
                // present. Otherwise it is an empty string.
                blockedReason.Add(new BlockedIcon { ToolTip = resourceString((moduleId != null) ? "LearnerDesktop.Content.BlockedItem.Precondition" : "LearnerDesktop.Content.Search.BlockedItem.Precondition"), CssClass = "LD_Sprite_IconLock Conditions Precondition", NavigationUrl = (moduleId != null) ? LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(linkGen, UrlParams.Module, moduleId.Value), "tabname", Tabs.ItemInfoTab.TabNames.PrerequisitesTab) : string.Empty });
            }

            if (blockingReasons.isBlockedByItemTimeRestriction)
            {
                blockedReason.Add(new BlockedIcon { ToolTip = resourceString((moduleId != null) ? "LearnerDesktop.Content.BlockedItem.TimeRestriction" : "LearnerDesktop.Content.Search.BlockedItem.TimeRestriction"), CssClass = "LD_Sprite_IconLock Conditions TimeRestriction" });
            }

            // The nullable flags count as set only when they have a value and it is true.
            if (blockingReasons.isLearningPaths != null && blockingReasons.isLearningPaths.Value)
            {
                blockedReason.Add(new BlockedIcon { ToolTip = resourceString((moduleId != null) ? "LearnerDesktop.Content.BlockedItem.LearningRecommendation" : "LearnerDesktop.Content.Search.BlockedItem.LearningRecommendation"), CssClass = "LD_Sprite_IconLock Conditions LearningRecommendation ", NavigationUrl = (moduleId != null) ? LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(linkGen, UrlParams.Module, moduleId.Value), "tabname", Tabs.ItemInfoTab.TabNames.TestLearningRecommendations) : string.Empty });
            }

            if (blockingReasons.isMaxExecutionsExceeded != null && blockingReasons.isMaxExecutionsExceeded.Value)
            {
                blockedReason.Add(new BlockedIcon { ToolTip = resourceString("LearnerDesktop.Content.BlockedItem.MaxTestExecutionsReached"), CssClass = "LD_Sprite_IconLock Conditions MaxExecutions" });
            }
        }

        return blockedReason;
    }

    public static bool CanUserAccessItem(Guid mandatorId, int userId, Guid itemId, ItemType itemType, bool multiMandatorMode, ViewModelType viewModelType)
    {
        bool result = false;
        List<SqlParameter> parameters = new List<SqlParameter>
        {
            new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) {Value = itemId},
            new SqlParameter("@itemType_id", SqlDbType.Int) {Value = (int) itemType},
            new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) {Value = mandatorId},
            new SqlParameter("@user_id", SqlDbType.Int) {Value = userId},
            new SqlParameter("@multiMandator", SqlDbType.Bit) {Value = multiMandatorMode},
            new SqlParameter("@viewModelType", SqlDbType.Int) {Value = (int) viewModelType}
        };

        using (DbAccess dbAccess = new DbAccess())
        {
            using (SqlDataReader reader = dbAccess.GetDataRows("sp_UserAuthorizedForItem", parameters))
            {
                if (reader.Read())
                {
                    // With no row read, or a value GetBool cannot interpret, access defaults to
                    // false.
                    result = CommonHelper.GetBool(reader["isAuthorized"], false);
                }
            }
            return result;
        }
    }

    public static string GetItemLearningObjectives(Guid item_id, int? version = null)
    {
        DynamicParameters dp = new DynamicParameters(new
        {
            itemId = item_id,
            version = version
        });

        using (var conn = new SqlConnection(Database.SqlConnString))
        {
            conn.Open();
            // Returns the first string from the procedure, or null when it returns no rows.
            return conn.Query<string>("sp_GetItemLearningObjectives", dp, null, true, Database.CommandTimeout, CommandType.StoredProcedure).FirstOrDefault();
        }
    }

    public static Dictionary<Guid, string> GetItemsForTgs(List<Guid> orgUnitIds, bool isOuAvailable, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent, ItemType itemType)
    {
        var dbAccess = new DbAccess();
        var parameters = new List<SqlParameter>();

        // For ItemType.All the type parameter is left out entirely.
        if (itemType != ItemType.All)
        {
            parameters.Add(new SqlParameter("@itemType", itemType));
        }

        // Non-positive target group ids are removed in place, so the caller's list is changed too.
        targetGroupIds?.RemoveAll(i => i <= 0);

        parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
        parameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
        parameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
        parameters.Add(new SqlParameter("@isOUAvailable", SqlDbType.Bit) { Value = isOuAvailable });

        try
        {
            using (var queryAccess = new DbAccess())
            {
                var ds = queryAccess.GetDataSetRows("sp_GetItemsForTgs", parameters);
                // Null is returned when there is no dataset or no table. An empty table gives an
                // empty dictionary. Rows with a missing id map to Guid.Empty, so a repeated id or
                // several empty ids make ToDictionary throw.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0].AsEnumerable()
                        .ToDictionary(row => DbUtil.GetColumnValue<Guid>(row, "id", new Guid()),
                            row => DbUtil.GetColumnValue<string>(row, "title", null));
                }
            }
        }
        finally
        {
            dbAccess.CloseConnection();
        }

        return null;
    }

    public static Dictionary<Guid, string> GetTrainingTitlesWithFeedback(Guid mandatorId)
    {
        var dbAccess = new DbAccess();
        var parameters = new List<SqlParameter>
        {
            new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId }
        };

        try
        {
            using (var queryAccess = new DbAccess())
            {
                // Rows map id to title as in GetItemsForTgs. Null is returned when no table comes
                // back.
                var ds = queryAccess.GetDataSetRows("sp_GetTrainingTitlesWithFeedback", parameters);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0].AsEnumerable()
                        .ToDictionary(row => DbUtil.GetColumnValue<Guid>(row, "id", new Guid()),
                            row => DbUtil.GetColumnValue<string>(row, "title", null));
                }
            }
        }
        finally
        {
            dbAccess.CloseConnection();
        }

        return null;
    }
}
