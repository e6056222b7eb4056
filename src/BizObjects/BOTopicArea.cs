using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.DTO.React;
using Veldabex.Web.ViewModel.ListEntries;

namespace Veldabex.BizObjects
{
  /// <summary>
  /// Marked visible to COM. Changing the public members of this class also changes what COM callers
  /// see.
  /// </summary>
  [ComVisible(true)]
  public class BOTopicArea : DataAccess.ITopicAreaData
  {
    /// <summary>
    /// One logger for the class. It is used only where a SqlException is logged and turned into a
    /// failed Result.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(BOTopicArea));

    /// <summary>Selects topic area entries.
    /// </summary>
    /// <param name="mandatorId">Retrieves only the topic areas assigned to the specified mandator if specified.</param>
    /// <param name="isMultiMandator">if set to <c>true</c> [is multi mandator].</param>
    /// <param name="languageId">The preferred language id.</param>
    /// <param name="fallbackLanguageId">The fallback language id.</param>
    /// <param name="pageIndex">Index of the page (zero-based).</param>
    /// <param name="recordsPerPage">The maximum records per page.</param>
    /// <param name="totalRecords">Total topic area entries available for the given filter if specified, not just those on the given page.</param>
    /// <param name="globalFilter">Comma-separated list of search patterns to filter the results. '*' corresponds to anything, ','corresponds or.
    /// The topic areas must have their title, last modifying user's name, or content matching this filter.</param>
    /// <param name="lastModifiedByFilter">Restriction to the users that have modified the topic areas last.</param>
    /// <returns>The list of topic area entries.</returns>
    public DataTable SelectTopicAreas(Guid? mandatorId, bool isMultiMandator, int languageId,
        int fallbackLanguageId, int pageIndex, int recordsPerPage, out int totalRecords,
        string globalFilter = null, string lastModifiedByFilter = null)
    {
      // Each filter is split into two patterns, passed as the procedure's _pattern_1 and
      // _pattern_2 parameters. MoveTopicAreasToPage splits its filters the same way.
      var globalSearch = DbUtil.SplitSeachPattern(globalFilter);
      var lastModifiedBySearch = DbUtil.SplitSeachPattern(lastModifiedByFilter);

      var parameters = new DynamicParameters(new
      {
        mandatorId,
        isMultiMandator,
        languageId,
        fallbackLanguageId,
        pageIndex,
        recordsPerPage,
        globalSearch_pattern_1 = globalSearch.Item1,
        globalSearch_pattern_2 = globalSearch.Item2,
        lastModifiedBySearch_pattern_1 = lastModifiedBySearch.Item1,
        lastModifiedBySearch_pattern_2 = lastModifiedBySearch.Item2
      });
      // This output is filled by the procedure with the total for the whole filter, not only the
      // rows on this page.
      parameters.Add("@totalRecords", null, DbType.Int32, ParameterDirection.Output);

      using (var conn = Database.CreateConnection())
      {
        conn.Open();
        var resultTable = new DataTable();
        resultTable.Load(conn.ExecuteReader("sp_SelectTopicAreas", parameters, commandTimeout: Database.CommandTimeout,
            commandType: CommandType.StoredProcedure));
        // Load reads the reader to the end. SQL Server sends output parameter values only after
        // the rows, so this read of @totalRecords has to stay after Load.
        totalRecords = parameters.Get<int>("@totalRecords");
        return resultTable;
      }
    }

    #region Columns

    /// <summary>
    /// Definitions of the names of the result columns for the procedures dealing with topic areas.
    /// </summary>
    public static class Columns
    {
      /// <summary>
      /// Identifier column constant.
      /// </summary>
      public const string Id = "id";

      /// <summary>
      /// The title
      /// </summary>
      public const string Title = "title";

      /// <summary>
      /// The title for learners
      /// </summary>
      public const string TitleForLearners = "titleForLearners";

      /// <summary>
      /// The title language count
      /// </summary>
      public const string TitleLanguageCount = "titleLanguageCount";

      /// <summary>
      /// The last modified by
      /// </summary>
      public const string LastModifiedBy = "lastModifiedBy";

      /// <summary>
      /// The last modified date
      /// </summary>
      public const string LastModifiedDate = "lastModified";

      /// <summary>
      /// The description
      /// </summary>
      public const string Description = "description";

      /// <summary>
      /// The deleted
      /// </summary>
      public const string Deleted = "deleted";

      /// <summary>
      /// The deleted by
      /// </summary>
      public const string DeletedBy = "deletedBy";

      /// <summary>
      /// The mandator name
      /// </summary>
      public const string MandatorName = "mandatorName";
    }

    #endregion

    /// <summary>
    /// Builds the learner tiles for the topic areas offered to the user in the education catalog.
    /// Each tile has an image URL, a display title and a direct link. The mandator is loaded once
    /// and reused for every row's link.
    /// </summary>
    public List<AssignedTopicAreaTileEntry> GetUserTopicAreasforEducationCatalog(int userId, int languageId, int fallbackLanguageId, int pageIndex, int recordsPerPage, Guid mandatorId, string urlRoot, Uri requestUrl)
    {
      var mandator = BOMandator.GetMandator(mandatorId);
      // Only the mandator's TrainingsMultiMandator flag goes to the procedure.
      var trainingsMultiMandator = mandator.TrainingsMultiMandator;
      var parameters = new DynamicParameters(new
      {
        userId,
        languageId,
        fallbackLanguageId,
        trainingsMultiMandator,
        pageIndex,
        recordsPerPage
      });

      parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);
      using (IDbConnection conn = Database.CreateConnection())
      {
        conn.Open();
        var res = conn.Query("sp_GetUserTopicAreas", parameters, commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure)
              .Select(x =>
              {
                Guid id = x.id;
                // A row without an image file gets a null image URL; otherwise the file id is
                // passed on as a string.
                string imageUrl = x.image_file_id == null ? null : BOFiles.GetFileURL(typeof(BOFiles), urlRoot, x.image_file_id.ToString(), true);
                // The learner title wins when it is non-empty; a null or "" titleForLearners falls
                // back to title.
                string title = x.titleForLearners != null && !string.IsNullOrEmpty(x.titleForLearners) ? x.titleForLearners : x.title;
                var infoDetails = x.info;

                // The link is a direct link to the topic area as a non-curriculum item. The
                // curriculum overload differs here only in IsCurriculum = true.
                var linkGenerator = Linker.LinkerFactory.CreateGenerator(
                  new BizObjects.Linker.LinkRoomDetails()
                  {
                    LinkedObjectId = id,
                    LinkedObjectType = LinkedObjectType.TopicArea,
                    LinkType = Linker.ItemLinkType.Direct,
                    IsCurriculum = false
                  },
                  mandator,
                  AppUser.Get(userId, false),
                  requestUrl,
                  urlRoot,
                  false
                );
                return new AssignedTopicAreaTileEntry(id, imageUrl, title, infoDetails, linkGenerator.GenerateLink());
              });

        // The Select is lazy. ToList runs the projection for each row, including building the
        // image URL and the link, and it does so before the using block disposes the connection.
        // It must stay inside the block.
        return res.ToList();
      }
    }

    public static List<SchedulerData> GetUserSchedulerData(int userId)
    {
      var parameters = new DynamicParameters(new { userId });
      using (IDbConnection conn = Database.CreateConnection())
      {
        conn.Open();
        var res = conn.Query("sp_GetUserSchedulerData", parameters, commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure)
              .Select(x =>
              {
                var schedulerData = new SchedulerData();
                schedulerData.item_id = x.item_id;
                schedulerData.itemType_id = x.itemType_id;
                schedulerData.title = x.title;
                schedulerData.image_file_id = x.image_file_id;
                schedulerData.startDate = x.startDate;
                schedulerData.endDate = x.endDate;

                return schedulerData;
              });

        return res.ToList();
      }
    }




    public static List<KeyValuePair<Guid, string>> GetUserTopicAreasForCurriculum(int userId, int languageId, int fallbackLanguageId)
    {
      var parameters = new DynamicParameters(new
      {
        userId,
        languageId,
        fallbackLanguageId
      });

      using (IDbConnection conn = Database.CreateConnection())
      {
        conn.Open();
        var res = conn.Query("sp_GetUserTopicAreasForCurriculum", parameters, commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure)
              .Select(x =>
              {
                // The same fallback applies: titleForLearners if non-empty, else title.
                string title = x.titleForLearners != null && !string.IsNullOrEmpty(x.titleForLearners) ? x.titleForLearners : x.title;
                // x.id must convert to Guid at runtime; the pairs keep the order the procedure
                // returns.
                return new KeyValuePair<Guid, string>(x.id, title);
              });

        return res.ToList();
      }
    }


    /// <summary>
    /// This is the curriculum counterpart of GetUserTopicAreasforEducationCatalog. Here the
    /// mandator is fetched inside the projection, once per row.
    /// </summary>
    public List<AssignedTopicAreaTileEntry> GetUserTopicAreasForCurriculum(int userId, int languageId, int fallbackLanguageId, int pageIndex, int recordsPerPage, Guid mandatorId, string urlRoot, Uri requestUrl)
    {
      var parameters = new DynamicParameters(new
      {
        userId,
        languageId,
        fallbackLanguageId,
        mandatorId,
        pageIndex,
        recordsPerPage
      });

      parameters.Add("@recordsInDatabase", null, DbType.Int32, ParameterDirection.Output);
      using (IDbConnection conn = Database.CreateConnection())
      {
        conn.Open();
        var res = conn.Query("sp_GetUserTopicAreasForCurriculum", parameters, commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure)
              .Select(x =>
              {
                Guid id = x.id;
                string imageUrl = x.image_file_id == null ? null : BOFiles.GetFileURL(typeof(BOFiles), urlRoot, x.image_file_id.ToString(), true);
                string title = x.titleForLearners != null && !string.IsNullOrEmpty(x.titleForLearners) ? x.titleForLearners : x.title;
                var infoDetails = x.info;

                var linkGenerator = Linker.LinkerFactory.CreateGenerator(
                  new BizObjects.Linker.LinkRoomDetails()
                  {
                    LinkedObjectId = id,
                    LinkedObjectType = LinkedObjectType.TopicArea,
                    LinkType = Linker.ItemLinkType.Direct,
                    IsCurriculum = true
                  },
                  BOMandator.GetMandator(mandatorId),
                  AppUser.Get(userId, false),
                  requestUrl,
                  urlRoot,
                  false
                );
                return new AssignedTopicAreaTileEntry(id, imageUrl, title, infoDetails, linkGenerator.GenerateLink());
              });

        return res.ToList();
      }
    }

    /// <summary>
    /// Determines whether user has any curriculum topic area.
    /// </summary>
    /// <param name="user_id">User identifier.</param>
    /// <returns>True if the user has at least one curriculum topic area.</returns>
    public static bool HasUserAnyCurriculumTopicArea(int user_id)
    {
      List<SqlParameter> parameters = new List<SqlParameter>();
      parameters.Add(new SqlParameter("@user_id", user_id));

      using (DbAccess dbAccess = new DbAccess())
      {
        // Any row in the first table counts. A null dataset or a dataset with no tables gives
        // false.
        DataSet ds = dbAccess.GetDataSetRows("sp_GetUserTopicAreasKeysForCurriculum", parameters);
        if (null != ds && ds.Tables.Count > 0)
        {
          return ds.Tables[0].Rows.Count > 0;
        }
      }
      return false;
    }

    /// <summary>
    /// Checks whether user can activate/see the specified topic area .
    /// </summary>
    /// <param name="user_id">The user identifier.</param>
    /// <param name="languageId">The preferred language id.</param>
    /// <param name="fallbackLanguageId">The fallback language id.</param>
    /// <param name="multiMandator">if set to <c>true</c> [is multi mandator].</param>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="isCurriculum">Whether the topic area is a curriculum.</param>
    /// <param name="mandator_id">The mandator identifier.</param>
    /// <returns></returns>
    public bool CanUserAccessTopicArea(int user_id, int languageId, int fallbackLanguageId, bool multiMandator, Guid topicAreaId, bool isCurriculum, Guid mandator_id)
    {
      // Access is decided by whether topicAreaId appears among the rows of the user's topic area
      // listing, not by a dedicated check.
      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@languageId", languageId),
                new SqlParameter("@fallbackLanguageId", fallbackLanguageId)
            };
      // The two branches call different procedures and so send different parameter sets. The
      // non-curriculum call adds the multi-mandator flag and the topic area id. The curriculum
      // call adds the mandator and an output count.
      if (!isCurriculum)
      {
        parameters.Add(new SqlParameter("@multiMandator", multiMandator));
        parameters.Add(new SqlParameter("@topicArea_id", topicAreaId));
      }
      else
      {
        parameters.Add(new SqlParameter("mandator_id", mandator_id));
        parameters.Add(new SqlParameter("@recordsInDatabase", DbType.Int32) { Direction = ParameterDirection.Output });
      }

      using (var dbAccess = new DbAccess())
      {
        DataSet ds = dbAccess.GetDataSetRows(isCurriculum ? "sp_GetUserTopicAreasForCurriculum" : "sp_GetUserTopicAreas", parameters);

        if (null != ds && ds.Tables.Count > 0)
        {
          // Field<Guid> needs a non-null "id" in every row. If no row matches, the result is
          // false.
          return ds.Tables[0].AsEnumerable().Any(row => row.Field<Guid>("id") == topicAreaId);
        }
      }

      return false;
    }

    /// <summary>
    /// Gets the specified topic area items.
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="mandatorID">The mandator ID.</param>
    public static List<KeyValuePair<Guid, int>> GetTopicAreaItems(Guid topicAreaId, Guid mandatorID)
    {
      // DbAccess is not in a using block; the finally below closes its connection on every path.
      var dbAccess = new DbAccess();

      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", topicAreaId),
                new SqlParameter("@mandator_id", mandatorID)
            };

      // The list stays empty when the dataset is null or has no tables.
      List<KeyValuePair<Guid, int>> items = new List<KeyValuePair<Guid, int>>();

      try
      {
        DataSet ds = dbAccess.GetDataSetRows("sp_GetTopicAreaItems", parameters);

        if (ds != null && ds.Tables.Count > 0)
        {
          // Pairs of item_id and sortOrder, in row order. sortOrder must be a non-null int.
          items.AddRange(ds.Tables[0].AsEnumerable().Select(item => new KeyValuePair<Guid, int>(item.Field<Guid>("item_id"), item.Field<int>("sortOrder"))));
        }
      }
      finally
      {
        dbAccess.CloseConnection();
      }

      return items;
    }

    /// <summary>
    /// Lists education offers available for assigning to a curriculum topic area. The offers
    /// already assigned, each with its sort order, are sent as a table-valued parameter.
    /// assignedEduOffers must not be null, because it is enumerated before the try. SQL errors are
    /// logged and returned as a failed Result.
    /// </summary>
    public static Result<List<AssignmentEntry<Guid>>> SelectEduOffersForCurriculumTopicAreaAssignment(
        Guid? topicAreaId, List<KeyValuePair<Guid, int>> assignedEduOffers, Guid mandatorId, int currentUserId, bool hasFullItemRight)
    {
      const string procedureName = "sp_SelectEduOffersForCurriculumTopicAreaAssignment";

      var assignedIds = assignedEduOffers.Select(item => item.Key).ToList();

      using (var conn = Database.CreateConnection())
      {
        // The connection is opened outside the try. An open failure therefore throws to the caller
        // instead of becoming a failed Result. The other Result-returning methods here follow the
        // same pattern.
        conn.Open();

        try
        {
          var result = conn.Query<AssignmentEntry<Guid>>(procedureName,
              new
              {
                topicAreaId,
                assignedEduOffers = assignedEduOffers.ConvertPairsToDataTable("key", "value").AsTableValuedParameter(typeName: "dbo.typeGuidSortedList"),
                mandatorId,
                currentUserId,
                hasFullItemRight
              },
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure).ToList();

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<List<AssignmentEntry<Guid>>>(errMsg);
        }
      }
    }

    /// <summary>
    /// Gets the curriculum education offers for 
    /// the specified topic area.
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="mandatorID">The mandator ID.</param>
    public static List<KeyValuePair<Guid, int>> GetTopicAreaCurriculumEduOffers(Guid topicAreaId, Guid mandatorID)
    {
      var dbAccess = new DbAccess();

      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", topicAreaId),
             new SqlParameter("@mandator_id", mandatorID)
            };

      List<KeyValuePair<Guid, int>> items = new List<KeyValuePair<Guid, int>>();

      try
      {
        DataSet ds = dbAccess.GetDataSetRows("sp_GetTopicAreaCurriculumEduOffers", parameters);

        if (ds != null && ds.Tables.Count > 0)
        {
          // Pairs of eduOffer_id and sortOrder, in row order. Both columns must be non-null.
          items.AddRange(ds.Tables[0].AsEnumerable().Select(item => new KeyValuePair<Guid, int>(item.Field<Guid>("eduOffer_id"), item.Field<int>("sortOrder"))));
        }
      }
      finally
      {
        dbAccess.CloseConnection();
      }

      return items;
    }

    /// <summary>
    /// Gets assigned courses and exams with added details like instructor info, availability.
    /// </summary>
    /// <param name="topicArea_id">The topic area identifier.</param>
    /// <param name="user_id">Id of the user for permission checks.</param>
    /// <returns>
    /// If found, dataset with assigned courses and exams.
    /// </returns>
    public static DataTable GetTopicAreaInfoItems(Guid topicArea_id, int user_id)
    {
      var dbAccess = new DbAccess();

      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@topicArea_id", topicArea_id),
                new SqlParameter("@user_id", user_id)
            };

      try
      {
        return dbAccess.GetDataSetRows("sp_GetTopicAreaInfoItems", parameters).Tables[0];
      }
      finally
      {
        // The connection is closed here even when reading the table throws.
        dbAccess.CloseConnection();
      }
    }


    /// <summary>
    /// Gets the curriculum education offers for 
    /// the specified topic area with added details like instructor info, publication.
    /// </summary>
    /// <param name="topicArea_id">The topic area identifier.</param>
    /// <param name="user_id">Id of the user for permission checks.</param> 
    /// <returns>
    /// If found, dataset with assigned courses and exams.
    /// </returns>
    public static DataTable GetTopicAreaCurriculumEduOffersInfo(Guid topicArea_id, int user_id, Guid? mandator_id = null)
    {
      var dbAccess = new DbAccess();

      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@topicArea_id", topicArea_id),
                new SqlParameter("@user_id", user_id)
            };
      // @mandator_id is sent only when a value is given; otherwise the procedure is called without
      // it.
      if (mandator_id.HasValue)
      {
        parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
      }

      try
      {
        DataSet ds = dbAccess.GetDataSetRows("sp_GetTopicAreaCurriculumEduOffersInfo", parameters);
        if (ds != null && ds.Tables.Count > 0)
        {
          return ds.Tables[0];
        }
        else
        {
          // Callers must handle null here as well as an empty table.
          return null;
        }
      }
      finally
      {
        // The connection is closed here on every path, including both returns above.
        dbAccess.CloseConnection();
      }
    }

    /// <summary>
    /// Assigns the specified items to the topic area .
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="itemIds">The item ids.</param>
    /// <param name="mandatorID">The mandator ID.</param>
    /// <returns>True if successful.</returns>
    public static bool AssignItemsToTopicArea(Guid topicAreaId, List<KeyValuePair<Guid, int>> itemIds, Guid mandatorID)
    {
      var dbAccess = new DbAccess();

      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", topicAreaId),
                DbUtil.Param("@itemIds", itemIds, "typeGuidSortedList"),
                new SqlParameter("mandator_id", mandatorID),
            };

      try
      {
        // Success means Execute returned exactly 0; any other value is reported as false.
        return dbAccess.Execute("sp_AssignItemsToTopicArea", parameters) == 0;
      }
      finally
      {
        dbAccess.CloseConnection();
        // This runs in finally, so stored search results are cleared after every attempt: on
        // success, on failure, and when Execute throws. It runs after the connection is closed.
        BOSearch.DeleteSearchResultsPhysical();
      }
    }

    /// <summary>
    /// Assigns the specified curriculum education offers to the topic area .
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="eduOfferIds">The education offer ids.</param>
    /// <param name="mandatorID">The mandator ID.</param>
    /// <returns>True if successful.</returns>
    public static bool AssignCurriculumEduOffersToTopicArea(Guid topicAreaId, List<KeyValuePair<Guid, int>> eduOfferIds, Guid mandatorID)
    {
      var dbAccess = new DbAccess();


      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", topicAreaId),
                DbUtil.Param("@eduOfferIds", eduOfferIds, "typeGuidSortedList"),
                new SqlParameter("mandator_id", mandatorID),
            };

      try
      {

        // Success means Execute returned exactly 0; any other value is reported as false.
        return dbAccess.Execute("sp_AssignCurriculumEduOffersToTopicArea", parameters) == 0;
      }
      finally
      {
        dbAccess.CloseConnection();
        // As in AssignItemsToTopicArea, search results are cleared even if the assignment fails or
        // throws.
        BOSearch.DeleteSearchResultsPhysical();
      }
    }

    /// <summary>
    /// Checks whether topic areas can be deleted.
    /// </summary>
    /// <param name="items">The list of topic area IDs to check.</param>
    /// <param name="mandatorId">The mandator id to which the deletion is requested.</param>
    /// <param name="languageId">The language id to use to fetch the titles of the topic areas.</param>
    /// <returns>List of topic area titles corresponding the given ids.</returns>
    public Result<List<string>> CheckTopicAreasForDeletion(List<Guid> items, Guid mandatorId, int languageId, int? fallbackLanguageId = default)
    {
      const string procedureName = "sp_CheckTopicAreasForDeletion";

      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          var result = conn.Query<string>(procedureName,
              new
              {
                items = DbUtil.ConvertToDataTable(items).AsTableValuedParameter(typeName: "dbo.typeGuidList"),
                mandatorId,
                languageId,
                fallbackLanguageId
              },
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure).ToList();

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<List<string>>(errMsg);
        }
      }
    }

    /// <summary>
    /// Deletes the given list of TopicAreas by IDs.
    /// </summary>
    /// <param name="items">List of IDs</param>
    /// <param name="deletingUserId">The user requesting the deletion</param>
    /// <param name="mandatorId">The mandator</param>
    /// <returns>List of affected TopicAreas.</returns>
    public Result<List<Tuple<Guid, string>>> DeleteTopicAreas(List<Guid> items, int deletingUserId, Guid? mandatorId, bool isMultiMandator, int languageId, int? fallbackLanguageId = default)
    {
      const string procedureName = "sp_DeleteTopicAreas";

      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // With splitOn "title", every column before "title" maps to the Guid and the rest maps
          // to the string. The procedure's result therefore has to list the id column first and
          // the title column after it, for example (id, title) → Tuple(id, title).
          var result = conn.Query<Guid, string, Tuple<Guid, string>>(procedureName,
              (id, title) => new Tuple<Guid, string>(id, title),
              new
              {
                items = DbUtil.ConvertToDataTable(items).AsTableValuedParameter(typeName: "dbo.typeGuidList"),
                deletingUserId,
                forMandatorId = mandatorId,
                isMultiMandator,
                languageId,
                fallbackLanguageId
              },
              commandTimeout: Database.CommandTimeout,
              splitOn: "title",
              commandType: CommandType.StoredProcedure
          ).ToList();

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<List<Tuple<Guid, string>>>(errMsg);
        }
      }
    }


    /// <summary>
    /// Reorders the given list of TopicAreas by IDs.
    /// </summary>
    /// <param name="items">List of IDs</param>
    /// <param name="sortIndex">The new position index.</param>
    /// <param name="forMandatorId">The mandator to which the topic areas are assigned</param>
    /// <returns>List of affected TopicAreas.</returns>
    public Result<List<Tuple<Guid, string>>> ReorderTopicAreas(List<Guid> items, int sortIndex, Guid? forMandatorId, bool isMultiMandator, int languageId, int? fallbackLanguageId = default)
    {
      const string procedureName = "sp_ReorderTopicAreas";

      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // The column layout is as in DeleteTopicAreas: id first, then title.
          var result = conn.Query<Guid, string, Tuple<Guid, string>>(procedureName,
              (id, title) => new Tuple<Guid, string>(id, title),
              new
              {
                items = DbUtil.ConvertToDataTable(items).AsTableValuedParameter(typeName: "dbo.typeGuidList"),
                sortIndex,
                forMandatorId,
                isMultiMandator,
                languageId,
                fallbackLanguageId
              },
              commandTimeout: Database.CommandTimeout,
              splitOn: "title",
              commandType: CommandType.StoredProcedure).ToList();

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<List<Tuple<Guid, string>>>(errMsg);
        }
      }
    }

    /// <summary>
    /// Moves the given topic areas to a given page.
    /// </summary>
    /// <param name="items">The list of topic area IDs.</param>
    /// <param name="pageIndex">The page to which the TopicAreas should be switched to.</param>
    /// <param name="forMandatorId">The mandator</param>
    /// <param name="globalFilter">The global filter to obtain the search range.</param>
    /// <param name="lastModifiedByFilter">The lastModifiedBy filter used to obtain the search range.</param>
    /// <returns>List of affected topic areas.</returns>
    public Result<List<Tuple<Guid, string>>> MoveTopicAreasToPage(List<Guid> items, int pageIndex, Guid? forMandatorId, bool isMultiMandator, string globalFilter, string lastModifiedByFilter, int languageId, int? fallbackLanguageId = default)
    {
      // The filters are split exactly as in SelectTopicAreas, so pageIndex refers to a page of the
      // same filtered listing.
      var globalSearch = DbUtil.SplitSeachPattern(globalFilter);
      var lastModifiedBySearch = DbUtil.SplitSeachPattern(lastModifiedByFilter);
      var procedureName = "sp_MoveTopicAreasToPage";

      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // The column layout is as in DeleteTopicAreas: id first, then title.
          var result = conn.Query<Guid, string, Tuple<Guid, string>>(procedureName,
              (id, title) => new Tuple<Guid, string>(id, title),
              new
              {
                items = DbUtil.ConvertToDataTable(items).AsTableValuedParameter(typeName: "dbo.typeGuidList"),
                pageIndex,
                forMandatorId,
                isMultiMandator,
                globalSearch_pattern_1 = globalSearch.Item1,
                globalSearch_pattern_2 = globalSearch.Item2,
                lastModifiedBySearch_pattern_1 = lastModifiedBySearch.Item1,
                lastModifiedBySearch_pattern_2 = lastModifiedBySearch.Item2,
                languageId,
                fallbackLanguageId
              },
              commandTimeout: Database.CommandTimeout,
              splitOn: "title",
              commandType: CommandType.StoredProcedure).ToList();

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<List<Tuple<Guid, string>>>(errMsg);
        }
      }
    }

    /// <summary>
    /// Creates a new topic area from a given model.
    /// </summary>
    /// <param name="model">Topic area model.</param>
    /// <param name="creatingUserId">The last modifying user identifier.</param>
    /// <param name="isMultiMandator">If true, TopicArea may be assigned to an additional MandatorId</param>
    /// <returns>The id of the created topic area.</returns>
    public Result<Guid> New(TopicAreaModel model, int creatingUserId, bool isMultiMandator = false)
    {
      // A null model gives a failed Result instead of throwing. The three localized collections
      // must be non-null, because ToList is called on each.
      if (model == null)
      {
        return Result.Fail<Guid>("Supplied topic area was null.");
      }

      const string procedureName = "sp_CreateTopicArea";

      var parameters = new DynamicParameters(new
      {
        image_file_guid = model.ImageFileId,
        nameLanguages = model.LocalizedTitles.ToList()
          .ConvertPairsToDataTable("key", "value")
          .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
        nameForLearnersLanguages = model.LocalizedTitlesForLearners.ToList()
          .ConvertPairsToDataTable("key", "value")
          .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
        descriptionLanguages = model.LocalizedDescriptions.ToList()
          .ConvertPairsToDataTable("key", "value")
          .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
        tag = model.Tag,
        isLinkGenerated = model.IsLinkGenerated,
        isMultiMandator,
        creatingUserId
      });
      // The id of the new topic area comes back only through this output parameter.
      parameters.Add("@topicAreaId", null, DbType.Guid, ParameterDirection.Output);

      // sp_CreateTopicArea
      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          var result = conn.Execute(procedureName, parameters,
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure);

          // Only a positive affected-row count counts as success. A result of 0, or -1 when the
          // procedure suppresses row counts, becomes a failed Result, and the output id is then
          // never read.
          return result > 0 ? Result.Ok(parameters.Get<Guid>("@topicAreaId"))
              : Result.Fail<Guid>($"'{procedureName}' failed returning {result}");
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<Guid>(errMsg);
        }
      }
    }

    /// <summary>
    /// Updates an existing topic area.
    /// </summary>
    /// <param name="model">Topic area model.</param>
    /// <param name="updatingUserId">The last modifying user identifier.</param>
    /// <returns>The updated topic area.</returns>
    public Result<TopicArea> Update(TopicAreaModel model, int updatingUserId)
    {
      // An update needs an existing Id; a null model or missing Id fails without touching the
      // database.
      if (model == null || !model.Id.HasValue)
      {
        return Result.Fail<TopicArea>("Supplied topic area was null or it has null id.");
      }

      const string procedureName = "sp_UpdateTopicArea";

      // sp_UpdateTopicArea
      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // QuerySingle throws when the procedure returns no row or more than one. That is not a
          // SqlException, so the catch below does not turn it into a failed Result.
          var result = conn.QuerySingle<TopicArea>(procedureName, new
          {
            id = model.Id.Value,
            image_file_guid = model.ImageFileId,
            nameLanguages_guid = model.LocalizedTitleId,
            nameLanguages = model.LocalizedTitles.ToList()
              .ConvertPairsToDataTable("key", "value")
              .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
            nameForLearnersLanguages_guid = model.LocalizedTitleForLearnersId,
            nameForLearnersLanguages = model.LocalizedTitlesForLearners.ToList()
              .ConvertPairsToDataTable("key", "value")
              .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
            descriptionLanguages_guid = model.LocalizedDescriptionId,
            descriptionLanguages = model.LocalizedDescriptions.ToList()
              .ConvertPairsToDataTable("key", "value")
              .AsTableValuedParameter(typeName: "dbo.typeIntStringPairs"),
            tag = model.Tag,
            isLinkGenerated = model.IsLinkGenerated,
            updatingUserId
          },
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure);

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<TopicArea>(errMsg);
        }
      }
    }

    /// <summary>
    /// Gets the specified message resources.
    /// </summary>
    /// <param name="resourceId">The resource ID.</param>
    public Result<List<Resource>> GetResources(Guid? resourceId)
    {
      // A new BOMessages is created for each call; the result comes from it unchanged.
      BOMessages boTemplates = new BOMessages();
      return boTemplates.GetResources(resourceId);
    }

    /// <summary>
    /// Gets the contact info about the description . if the contact is not specified, then returnes the general one.
    /// </summary>
    /// <param name="topicAreaId">The topic area id.</param>
    /// <returns>The contact.</returns>
    public Result<BOContacts.Contact> GetContactInfo(Guid? topicAreaId)
    {
      return BOContacts.GetContactInfo(topicAreaId);
    }

    /// <summary>
    /// Gets topic area's nonlocalized properties by id.
    /// </summary>
    /// <param name="topicAreaId">The id of the topic area.</param>
    /// <returns>The basic properties of the topic area.</returns>
    public Result<TopicArea> GetTopicAreaNonLocalized(Guid topicAreaId)
    {
      const string procedureName = "sp_GetTopicAreaNonLocalized";

      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // An unknown id gives no row, so the result is Ok with a null value rather than a
          // failure. Callers have to check the value.
          var result = conn.QueryFirstOrDefault<TopicArea>(procedureName,
              new
              {
                topicAreaId
              },
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure);

          return Result.Ok(result);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<TopicArea>(errMsg);
        }
      }
    }

    /// <summary>
    /// Determines if the specified topic area's tag is unique.
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="tag">The tag.</param>
    /// <returns></returns>
    public Result<bool> IsTagUnique(Guid topicAreaId, string tag)
    {
      const string procedureName = "sp_IsTopicAreaTagUnique";
      using (var conn = Database.CreateConnection())
      {
        conn.Open();

        try
        {
          // FirstOrDefault yields false when the procedure returns no row, so a missing answer
          // reads as "not unique".
          var res = conn.Query<bool>(
              procedureName, new
              {
                topicAreaId,
                tag
              },
              commandTimeout: Database.CommandTimeout,
              commandType: CommandType.StoredProcedure)
              .FirstOrDefault();

          return Result.Ok(res);
        }
        catch (SqlException ex)
        {
          var errMsg = $"SQL Exception occurred when executing '{procedureName}'";
          Log.Error(errMsg, ex);
          return Result.Fail<bool>(errMsg);
        }
      }
    }

    /// <summary>
    /// Gets the info details.
    /// </summary>
    /// <param name="topicAreaId">The topic area identifier.</param>
    /// <param name="userId">The user identifier.</param>
    /// <returns></returns>
    public static DataRow GetInfoDetails(Guid topicAreaId, int userId)
    {
      var parameters = new List<SqlParameter>
            {
                new SqlParameter("@topicArea_id", topicAreaId),
                new SqlParameter("@user_id", userId)
            };

      var dbAccess = new DbAccess();

      try
      {
        dbAccess.GetDataSetRows(out var dataSet, "sp_GetTopicAreaInfo", parameters);

        // Only the first row of the first table is used; any further rows are ignored.
        if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
        {
          return dataSet.Tables[0].Rows[0];
        }
      }
      finally
      {
        dbAccess.CloseConnection();
      }

      // Returned when the procedure yields no table or no row.
      return null;
    }

  }
}
