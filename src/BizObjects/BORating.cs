/*
 * Reads and writes rating categories and the ratings, comments and notification data attached to
 * items, almost entirely through SQL Server stored procedures. Each database method opens its own
 * connection, either through Database.CreateConnection with Dapper or through the DbAccess helper.
 * It sends its arguments as parameters and maps the rows back, so the class keeps no state between
 * calls apart from the static logger. Search text is split by DbUtil.SplitSeachPattern into two
 * parameters. Lists of ids, item types, ratings or localized strings travel as table-valued
 * parameters of the dbo.typeIntList, dbo.typeGuidList and dbo.typeIntStringPairs types. Paged
 * queries return the full match count through an @totalRecords output parameter read after the
 * rows. Methods returning Result catch SqlException, log it and return a failed Result, while the
 * other database methods have no catch, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.ViewModel.DTO;
using Dapper;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// ComVisible(true) exposes the public members of this class to COM clients as well as to .NET
	/// callers; the class implements DataAccess.IRatingData.
	/// </summary>
	[ComVisible(true)]
	public class BORating : DataAccess.IRatingData
	{
        /// <summary>
        /// One logger for the type, shared by every instance; each catch block writes the failing
        /// procedure name and the SqlException to it before returning a failed Result.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(BORating));

        #region Columns

        /// <summary>
        /// String constants for result-column names such as ids, titles, item types, ratings,
        /// averages and deletion fields.
        /// </summary>
        public static class Columns
        {
            public const string Id = "id";
            public const string ItemId = "item_id";
            public const string Title = "title";
            public const string TitleForLearners = "titleForLearners";
            public const string TitleLanguageCount = "titleLanguageCount";
            public const string ItemType = "itemType";
            public const string ItemTypes = "itemTypes";
            public const string ItemTypeId = "itemType_id";
            public const string ItemTypeCodeKey = "itemTypeCodeKey";
            public const string ItemTypeCodeKeys = "itemTypeCodeKeys";
            public const string FirstTwoItemTypes = "firstTwoItemTypes";
            public const string LastModifiedBy = "lastModifiedBy";
            public const string LastModifiedDate = "lastModified";
            public const string Rating = "rating";
            public const string AverageRating = "averageRating";
            public const string NumberOfRatings = "numberOfRatings";
            public const string Description = "description";
            public const string Deleted = "deleted";
            public const string DeletedBy = "deletedBy";
            public const string Comment = "comment";
            public const string MandatorName = "mandatorName";
            public const string CategoryCount = "categoryCount";
        }

        #endregion


        /// <summary>
        /// Returns one page of rating categories as a DataTable, plus, through totalRecords, the
        /// count of all categories that pass the filters. Titles are requested in languageId, with
        /// fallbackLanguageId passed alongside. pageIndex and recordsPerPage are sent unchanged, so
        /// their base and limits are whatever sp_SelectRatingCategories expects.
        /// </summary>
        public DataTable SelectRatingCategories(Guid? mandatorId, bool isMultiMandator, int languageId, int fallbackLanguageId, int pageIndex, int recordsPerPage, out int totalRecords, string globalFilter = null, IEnumerable<ItemType> itemTypeFilter = null, string lastModifiedByFilter = null)
        {
            // Each filter is split into two parts that are sent as separate parameters (Filter1
            // and Filter2); a null filter is handed to SplitSeachPattern as is.
            Tuple<string, string> lastModifiedByFilterTuple = DbUtil.SplitSeachPattern(lastModifiedByFilter);
            Tuple<string, string> splittedSearchPattern = DbUtil.SplitSeachPattern(globalFilter);
            // A null itemTypeFilter becomes an empty list, so an empty table-valued parameter is
            // sent rather than a null one; each enum value is cast to its integer code for the
            // single "value" column.
            List<int> itemTypeFilterAsInts = itemTypeFilter == null ? new List<int>() : itemTypeFilter.Select(it => (int)it).ToList();

            // Dapper turns each property of the anonymous object into a parameter of the same
            // name, so renaming a property renames the procedure parameter it feeds.
            var parameters = new DynamicParameters(new
            {
                mandatorId,
                isMultiMandator,
                languageId,
                fallbackLanguageId,
                pageIndex,
                recordsPerPage,
                itemTypeFilter = DbUtil.ConvertToDataTable(itemTypeFilterAsInts, "value").AsTableValuedParameter("dbo.typeIntList"),
                globalFilter1 = splittedSearchPattern.Item1,
                globalFilter2 = splittedSearchPattern.Item2,
                lastModifiedByFilter1 = lastModifiedByFilterTuple.Item1,
                lastModifiedByFilter2 = lastModifiedByFilterTuple.Item2,
            });

            // The output parameter is added separately because the anonymous-object properties are
            // input-only; its value is read back with Get after execution.
            parameters.Add("@totalRecords", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();

                var dt = new DataTable();
                // DataTable.Load reads the whole first result set. The total count is read only
                // afterwards, because SQL Server sends output parameter values after the result
                // rows.
                dt.Load(connection.ExecuteReader("sp_SelectRatingCategories", parameters, commandType: CommandType.StoredProcedure, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout));
                totalRecords = parameters.Get<int>("@totalRecords");
                return dt;
            }
        }

        /// <summary>
        /// Loads one rating category by id without localizing it. QueryFirstOrDefault yields null
        /// when the procedure returns no row, so a successful Result may carry a null value;
        /// callers must check both the Result and its value.
        /// </summary>
        public Result<RatingCategory> GetRatingCategoryNonLocalized(Guid RatingCategoryId)
        {
            const string spName = "sp_GetRatingCategoryNonLocalized";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    RatingCategory retVal = cn.QueryFirstOrDefault<RatingCategory>(spName, new
                    {
                        categoryId = RatingCategoryId
                    }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure);

                    return Result.Ok(retVal);
                }
                catch (SqlException ex)
                {
                    // The failure message names only the procedure; the SqlException details go to
                    // the log and are not placed in the Result.
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<RatingCategory>(msg);
                }
            }
        }

        /// <summary>
        /// Delegates to a new BOMessages instance on every call; a null resourceId is passed
        /// through unchanged.
        /// </summary>
        public Result<List<Resource>> GetResources(Guid? resourceId) => new BOMessages().GetResources(resourceId);

        /// <summary>
        /// Moves the given categories to position sortIndex in the category order for the mandator.
        /// It returns the (id, title) pairs the procedure reports, with titles localized in
        /// languageId and the optional fallback.
        /// </summary>
        public Result<List<Tuple<Guid, string>>> ReorderRatingCategories(List<Guid> items, int sortIndex, Guid? forMandatorId, bool isMultiMandator, int languageId, int? fallbackLanguageId = null)
        {
            const string spName = "sp_ReorderRatingCategories";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    // splitOn "title" tells Dapper where the second value starts: the columns
                    // before title map to the Guid and title maps to the string, which the lambda
                    // pairs into a Tuple. If the result set has no column named title, Dapper
                    // throws an exception that is not a SqlException and so is not caught here.
                    var result = cn.Query<Guid, string, Tuple<Guid, string>>(spName, (id, title) => new Tuple<Guid, string>(id, title), new
                    {
                        categoryIdList = DbUtil.ConvertToDataTable(items, "value").AsTableValuedParameter("dbo.typeGuidList"),
                        sortIndex,
                        mandatorId = forMandatorId,
                        isMultiMandator,
                        languageId,
                        fallbackLanguageId
                    }, splitOn: "title", commandTimeout: Veldabex.DataAccess.Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<Tuple<Guid, string>>>(msg);
                }
            }
        }

        /// <summary>
        /// Moves the given categories onto page pageIndex of the filtered listing. It sends the
        /// same global, last-modified-by and item-type filters, split in the same way, as
        /// SelectRatingCategories, so the two must be kept in step when a filter changes.
        /// </summary>
        public Result<List<Tuple<Guid, string>>> MoveRatingCategoriesToPage(List<Guid> items, int pageIndex, Guid? forMandatorId, bool isMultiMandator, string globalFilter, string lastModifiedByFilter, int languageId, int? fallbackLanguageId, IEnumerable<ItemType> itemTypeFilter = null)
        {
            Tuple<string, string> lastModifiedByFilterTuple = DbUtil.SplitSeachPattern(lastModifiedByFilter);
            Tuple<string, string> splittedSearchPattern = DbUtil.SplitSeachPattern(globalFilter);
            // As in SelectRatingCategories, a null item-type filter becomes an empty integer
            // table.
            List<int> itemTypeFilterAsInts = itemTypeFilter == null ? new List<int>() : itemTypeFilter.Select(it => (int)it).ToList();
            const string spName = "sp_MoveRatingCategoriesToPage";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<Guid, string, Tuple<Guid, string>>(spName, (id, title) => new Tuple<Guid, string>(id, title), new
                    {
                        categoryIdList = DbUtil.ConvertToDataTable(items, "value").AsTableValuedParameter("dbo.typeGuidList"),
                        pageIndex,
                        mandatorId = forMandatorId,
                        isMultiMandator,
                        globalFilter1 = splittedSearchPattern.Item1,
                        globalFilter2 = splittedSearchPattern.Item2,
                        lastModifiedByFilter1 = lastModifiedByFilterTuple.Item1,
                        lastModifiedByFilter2 = lastModifiedByFilterTuple.Item2,
                        itemTypeFilter = DbUtil.ConvertToDataTable(itemTypeFilterAsInts, "value").AsTableValuedParameter("dbo.typeIntList"),
                        languageId,
                        fallbackLanguageId
                    }, splitOn: "title", commandTimeout: Veldabex.DataAccess.Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<Tuple<Guid, string>>>(msg);
                }
            }
        }

        /// <summary>
        /// Sends the categories to sp_CheckRatingCategoriesForDeletion and returns its
        /// single-column string rows; an empty list is a valid successful result. Unlike the
        /// neighbouring methods, mandatorId is required here and no isMultiMandator flag is sent.
        /// </summary>
        public Result<List<string>> CheckCategoriesForDeletion(List<Guid> items, Guid mandatorId, int languageId, int? fallbackLanguageId)
        {
            const string spName = "sp_CheckRatingCategoriesForDeletion";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<string>(spName, new
                    {
                        categoryIdList = DbUtil.ConvertToDataTable(items, "value").AsTableValuedParameter("dbo.typeGuidList"),
                        mandatorId,
                        languageId,
                        fallbackLanguageId
                    }, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);

                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<string>>(msg);
                }
            }
        }

        /// <summary>
        /// Deletes the given categories on behalf of deletingUserId and returns the (id, title)
        /// pairs the procedure reports, split on title as in ReorderRatingCategories.
        /// </summary>
        public Result<List<Tuple<Guid, string>>> DeleteCategories(List<Guid> items, int deletingUserId, Guid? mandatorId, bool isMultiMandator, int languageId, int? fallbackLanguageId)
        {
            const string spName = "sp_DeleteRatingCategories";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<Guid, string, Tuple<Guid, string>>(spName, (id, title) => new Tuple<Guid, string>(id, title), new
                    {
                        categoryIdList = DbUtil.ConvertToDataTable(items, "value").AsTableValuedParameter("dbo.typeGuidList"),
                        deletingUserId,
                        mandatorId,
                        isMultiMandator,
                        languageId,
                        fallbackLanguageId
                    }, splitOn: "title", commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<Tuple<Guid, string>>>(msg);
                }
            }
        }

        /// <summary>
        /// Creates a rating category and returns its new id. Each localized collection is turned
        /// into a list of pairs and sent as key/value rows of dbo.typeIntStringPairs, and the item
        /// types are sent as integer codes; excludeCategoryFromRelatedItems is false unless given.
        /// </summary>
        public Result<Guid> New(RatingCategoryModel RatingCategory, int creatingUserId, bool isMultiMandator, bool excludeCategoryFromRelatedItems = false)
        {
            const string spName = "sp_NewRatingCategory";

            // A null model is rejected before any connection is opened.
            if (RatingCategory == null)
                return Result.Fail<Guid>($"Supplied rating category was null.");

            var parameters = new DynamicParameters(new
            {
                localizedTitles = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedTitles.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                localizedTitlesForLearners = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedTitlesForLearners.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                localizedDescriptions = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedDescriptions.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                isCommentPossible = RatingCategory.IsCommentPossible,
                itemTypes = DbUtil.ConvertToDataTable(RatingCategory.ItemTypes.Select(it => (int)it).ToList(), "value").AsTableValuedParameter("dbo.typeIntList"),
                excludeCategoryFromRelatedItems,
                isMultiMandator = isMultiMandator,
                creatingUser_id = creatingUserId
            });

            // The new id comes back only through this output parameter, so it is meaningful only
            // after Execute has run.
            parameters.Add("@RatingCategoryId", dbType: DbType.Guid, direction: ParameterDirection.Output);

            using (var connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();
                try
                {
                    int retVal = connection.Execute(spName, parameters, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                    // Execute returns the affected-row count reported by the server. Only a
                    // positive count counts as success and lets the output id be read. Zero or a
                    // negative count yields a failed Result naming the procedure and the count,
                    // for example "'sp_NewRatingCategory' failed returning 0".
                    if (retVal > 0)
                    {
                        Guid id = parameters.Get<Guid>("@RatingCategoryId");
                        return Result.Ok(id);
                    }
                    return Result.Fail<Guid>(String.Format("'{0}' failed returning {1}", spName, retVal));
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<Guid>(msg);
                }
            }
        }

        /// <summary>
        /// Updates an existing category and returns the row the procedure sends back. The model
        /// must carry an Id, and the ids of the localized title, learner title and description are
        /// sent alongside their new text rows.
        /// </summary>
        public Result<RatingCategory> Update(RatingCategoryModel RatingCategory, int updatingUserId)
        {
            const string spName = "sp_UpdateRatingCategory";

            if (RatingCategory == null || !RatingCategory.Id.HasValue)
                return Result.Fail<RatingCategory>("Supplied rating category or its Id was null.");

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    // QuerySingle expects exactly one row. Zero or several rows make Dapper throw
                    // InvalidOperationException, which is not a SqlException and therefore leaves
                    // this method uncaught.
                    var retVal = cn.QuerySingle<RatingCategory>(spName, new
                    {
                        categoryId = RatingCategory.Id.Value,
                        titleId = RatingCategory.LocalizedTitleId,
                        localizedTitles = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedTitles.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                        titleIdForLearners = RatingCategory.LocalizedTitleForLearnersId,
                        localizedTitlesForLearners = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedTitlesForLearners.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                        descriptionId = RatingCategory.LocalizedDescriptionId,
                        localizedDescriptions = DbUtil.ConvertPairsToDataTable(RatingCategory.LocalizedDescriptions.ToList(), "key", "value").AsTableValuedParameter("dbo.typeIntStringPairs"),
                        isCommentPossible = RatingCategory.IsCommentPossible,
                        itemTypes = DbUtil.ConvertToDataTable(RatingCategory.ItemTypes.Select(it => (int)it).ToList(), "value").AsTableValuedParameter("dbo.typeIntList"),
                        updatingUser_id = updatingUserId
                    }, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);

                    return Result.Ok(retVal);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<RatingCategory>(msg);
                }
            }
        }

        /// <summary>
        /// Returns the item types linked to a category. Dapper maps the single integer column
        /// straight onto the ItemType enum, so an integer with no named member still becomes an
        /// enum value without error.
        /// </summary>
        public Result<List<ItemType>> GetItemTypes(Guid RatingCategoryId)
        {
            const string spName = "sp_GetItemTypesForRatingCategory";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<ItemType>(spName, new
                    {
                        categoryId = RatingCategoryId
                    }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<ItemType>>(msg);
                }
            }
        }

        /// <summary>
        /// Returns one page of the item rating overview and the overall match count. Unlike the
        /// category listing, the sort is chosen by the caller through sortColumn and
        /// isSortAscending, and the date range, item type and rating list are optional filters.
        /// </summary>
        public DataTable SelectItemRatingOverview(Guid mandatorId, string globalFilter, DateTime? fromDateFilter, DateTime? toDateFilter, ItemType? itemType, bool? trainingUsersFromAllMandators, List<int> ratingFilter, bool isMultiMandator, string sortColumn, bool isSortAscending, int pageIndex, int recordsPerpage, out int totalRecords)
        {
            // globalFilter is split into two search parts, like the other searches in this class.
            var dateFilterSplit = DbUtil.SplitSeachPattern(globalFilter);

            var dp = new DynamicParameters(new
            {
                mandatorId,
                globalFilter1 = dateFilterSplit.Item1,
                globalFilter2 = dateFilterSplit.Item2,
                fromDateFilter,
                toDateFilter,
                itemTypeFilter = itemType == null ? null : (int?)itemType,
                ratingFilter = DbUtil.ConvertToDataTable(ratingFilter ?? new List<int>(), "value").AsTableValuedParameter("dbo.typeIntList"),
                isMultiMandator,
                sortColumn,
                isSortAscending,
                pageIndex,
                recordsPerpage
            });
            // trainingUsersFromAllMandators is added only when it has a value; with null, the
            // procedure receives no such parameter at all rather than a NULL.
            trainingUsersFromAllMandators.IfNotNull(t => dp.AddDynamicParams(new { trainingUsersFromAllMandators = t }));
            dp.Add("@totalRecords", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();
                var dt = new DataTable();
                dt.Load(connection.ExecuteReader("sp_SelectItemRatingOverview", dp, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout));
                totalRecords = dp.Get<int>("@totalRecords");
                return dt;
            }
        }

        /// <summary>
        /// Returns one page of per-category rating rows and the match count; the rating id,
        /// mandator and date range are optional. globalFilter is sent whole here, without the
        /// two-part split used by the other searches.
        /// </summary>
        public DataTable SelectItemRatingCategoriesOverview(Guid? userItemRating_id, string globalFilter, int language_id, int pageIndex, int recordsPerPage, out int totalRecords, Guid? mandator_id = null, DateTime? dateFrom = null, DateTime? dateTo = null)
        {
            var dp = new DynamicParameters(new
            {
                userItemRating_id,
                mandator_id,
                language_id,
                globalFilter,
                dateFrom,
                dateTo,
                pageIndex,
                recordsPerPage
            });
            dp.Add("@totalRecords", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();
                var dt = new DataTable();
                dt.Load(connection.ExecuteReader("sp_SelectItemRatingCategoriesOverview", dp, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout));
                totalRecords = dp.Get<int>("@totalRecords");
                return dt;
            }
        }

		/// <summary>
		/// Creates dictionary source for a combo box from the provided list of item types. 
		/// The -1 item represents ALL and it's value is taken from a resource string.
		/// </summary>
		/// <param name="resourceStringFunc">a delegate to get a resource string from a id</param>
		/// <param name="mandatorAvailableTypes">available types to select from </param>
		/// <param name="includeAll">enables adding -1 representing ALL at the beginnig of the dictionary</param>
		public static Dictionary<int, string> GetItemTypesDataSource(Func<string, string> resourceStringFunc, List<ItemType> mandatorAvailableTypes, bool includeAll = false)
        {
            // Worked example: with includeAll true and item types whose codes are 3 and 7, the
            // result holds -1 mapped to the text of "AdminTool.General.ComboBox.All", 3 mapped to
            // the text for "AdminTool.AdminModuleDesigner.ModuleItemTypes.3", and 7 mapped to the
            // text for the matching key ending in 7.
            Dictionary<int, string> retVal = new Dictionary<int, string>();

            // we need an all record for the language-insensitive filter
            if (includeAll)
            {
                retVal.Add(-1, resourceStringFunc("AdminTool.General.ComboBox.All"));
            }
            // Dictionary.Add throws ArgumentException if the list holds the same type twice;
            // InvariantCulture keeps the integer in plain digits whatever the thread culture is.
            foreach (int itemTypeId in mandatorAvailableTypes.Select(it => (int)it))
            {
                retVal.Add(itemTypeId, resourceStringFunc(String.Format(CultureInfo.InvariantCulture,
                                                                        "AdminTool.AdminModuleDesigner.ModuleItemTypes.{0}",
                                                                        itemTypeId)));
            }

            return retVal;
        }

        /// <summary>
        /// Returns one page of comments for an item within a category, using the DbAccess helper
        /// instead of Dapper. The rating filter, mandator, date range, empty-comment switch and
        /// anonymity flag are optional, and dates are sorted descending unless dateDescending is
        /// false.
        /// </summary>
        public DataTable SelectItemRatingComments(Guid item_id, Guid category_id, string commentFilter,
                                                string authorNameFilter, int pageIndex, int recordsPerPage,
                                                out int totalRecords, bool dateDescending = true,
                                                List<int> ratingFilter = null, Guid? mandator_id = null,
                                                DateTime? dateFrom = null, DateTime? dateTo = null,
                                                bool onlyNonEmptyComments = false, bool areRatingsAnonymous = true)
        {
            Tuple<string, string> authorNameFilterTuple = DbUtil.SplitSeachPattern(authorNameFilter);

            // totalRecords starts at 0 so the out parameter is assigned even when no table comes
            // back; the same 0 seeds the output SqlParameter below.
            totalRecords = 0;

            // The comment text goes through DbUtil.WildcardSearch, while the author name is sent
            // as the two split parts with an explicit NVarChar type.
            List<SqlParameter> parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@item_id", item_id),
                    new SqlParameter("@category_id", category_id),
                    new SqlParameter("@mandator_id", mandator_id),
                    new SqlParameter("@dateDescending", dateDescending ? 1 : 0),
                    DbUtil.Param("@ratingFilter", ratingFilter),
                    new SqlParameter("@commentFilter", DbUtil.WildcardSearch(commentFilter)),
                    new SqlParameter("@authorNameFilter1", SqlDbType.NVarChar)
                    {
                        Value = authorNameFilterTuple.Item1
                    },
                    new SqlParameter("@authorNameFilter2", SqlDbType.NVarChar)
                    {
                        Value = authorNameFilterTuple.Item2
                    },
                    new SqlParameter("@dateFrom", dateFrom),
                    new SqlParameter("@dateTo", dateTo),
                    new SqlParameter("@pageIndex", pageIndex),
                    new SqlParameter("@recordsPerPage", recordsPerPage),
                    new SqlParameter("@totalRecords", totalRecords)
                    {
                        Direction = ParameterDirection.Output
                    },
                    new SqlParameter("@onlyNonEmptyComments", SqlDbType.Bit)
                    {
                        Value = onlyNonEmptyComments
                    },
                    new SqlParameter("@areRatingsAnonymous", SqlDbType.Bit)
                    {
                        Value = areRatingsAnonymous
                    }
                };

            using (Veldabex.DataAccess.DbAccess access = new Veldabex.DataAccess.DbAccess())
            {
                DataSet ds = access.GetDataSetRows("sp_SelectItemRatingComments", parameters);
                // A null DataSet, or one with no tables, leaves totalRecords at 0 and makes the
                // method return null instead of a table, so callers must handle null.
                if (ds != null && ds.Tables.Count > 0)
                {
                    // The count is read back from the same SqlParameter object placed in the list.
                    // Single throws unless exactly one parameter has that name, and the int cast
                    // needs the procedure to have set a non-NULL value.
                    totalRecords = (int)parameters.Where(p => p.ParameterName == "@totalRecords").Single().Value;
                    return ds.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns one page of comments as CommentEntry objects from the same procedure as the
        /// DataTable overload. Dates are formatted with the pattern from
        /// resourcer("ShortDateFormatString"), and a null author name becomes the anonymized-user
        /// resource text. Each user_id is turned into an EncryptedId bound to sessionId, and
        /// IsVisitor is true for comments whose user_id differs from pageUserId.
        /// </summary>
        public List<CommentEntry> SelectItemRatingComments(Guid item_id, Guid category_id, string commentFilter,
                                                string authorNameFilter, int pageIndex, int recordsPerPage,
                                                out int totalRecords, int pageUserId, string sessionId, Func<string,string> resourcer,
                                                bool dateDescending = true, List<int> ratingFilter = null, Guid? mandator_id = null,
                                                DateTime? dateFrom = null, DateTime? dateTo = null,
                                                bool onlyNonEmptyComments = false, bool areRatingsAnonymous = true)
        {
            Tuple<string, string> authorNameFilterTuple = DbUtil.SplitSeachPattern(authorNameFilter);

            totalRecords = 0;

            var parameters = new DynamicParameters(new
            {
                item_id,
                mandator_id,
                category_id,
                dateDescending = dateDescending ? 1 : 0,
                ratingFilter = DbUtil.ConvertToDataTable(ratingFilter, "value").AsTableValuedParameter("dbo.typeIntList"),
                commentFilter = DbUtil.WildcardSearch(commentFilter),
                authorNameFilter1 = authorNameFilterTuple.Item1,
                authorNameFilter2 = authorNameFilterTuple.Item2,
                dateFrom,
                dateTo,
                pageIndex,
                recordsPerPage,
                onlyNonEmptyComments,
                areRatingsAnonymous
            });
            
            // Added separately as an Int32 output so its value can be read back after the rows are
            // consumed.
            parameters.Add("@totalRecords", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();

                // buffered: true makes Dapper read every row into memory before ToList returns.
                // The row members lastModified, AuthorName, rating, comment and user_id are
                // resolved by name through dynamic binding, so they must match the procedure's
                // column names.
                var comments = connection.Query("sp_SelectItemRatingComments", parameters, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout, buffered: true)
                    .Select(x => 
                    new CommentEntry 
                    { 
                        CommentDate = x.lastModified.ToString(resourcer("ShortDateFormatString")),
                        AuthorName = x.AuthorName == null ? resourcer("AdminTool.DefaultValues.DeletedUserSettings.AnonimiziedUserName") : x.AuthorName,
                        Rating = (int)x.rating,
                        Comment = x.comment,
                        EncryptedId = BOUtil.GetEncryptedId(x.user_id, sessionId),
                        IsVisitor = pageUserId != x.user_id // we ned to explicitly add it since it's not anymore in the view model after we created the DTO here (used for comment deleting)
                    }).ToList();
                // Read only after ToList has consumed all rows, once the output value has arrived.
                totalRecords = parameters.Get<int>("@totalRecords");
                return comments;
            }
        }

        /// <summary>
        /// Deletes the listed comments on behalf of deletingUserId, with the ids wrapped by
        /// DbUtil.Param. It returns true only when DbAccess.Execute returns 0, and false for any
        /// other value.
        /// </summary>
        public bool DeleteItemCategoryComments(List<Guid> commentIds, int deletingUserId)
        {
            var parameters = new List<SqlParameter>()
                {
                    DbUtil.Param("@commentIds", commentIds),
                    new SqlParameter("@deletingUserId", deletingUserId)
                };

            using (Veldabex.DataAccess.DbAccess access = new Veldabex.DataAccess.DbAccess())
            {
                return access.Execute("sp_DeleteItemRatingCategoryComments", parameters) == 0;
            }
        }

        /// <summary>
        /// Lists the rating categories that can be assigned to items of itemType_id, with titles in
        /// languageId. The currently assigned ids are sent as a Guid table, and Dapper maps each
        /// row onto AssignmentEntry&lt;Guid&gt; by column name.
        /// </summary>
        public Result<List<AssignmentEntry<Guid>>> SelectRatingCategoriesForAssignment(int itemType_id, int languageId, List<Guid> assignedRatingCategories, Guid? mandatorId = null)
        {
            const string spName = "sp_SelectRatingCategoriesForAssignment";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<AssignmentEntry<Guid>>(spName, new
                    {
                        itemType_id,
                        languageId,
                        assignedRatingCategories = DbUtil.ConvertToDataTable(assignedRatingCategories, "value").AsTableValuedParameter("dbo.typeGuidList"),
                        mandatorId
                    }, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<AssignmentEntry<Guid>>>(msg);
                }
            }
        }

        /// <summary>
        /// Loads an item's rating categories with their aggregate ratings. splitOn divides each row
        /// into three objects: the columns before averageRating fill ItemRatingCategoryOverview,
        /// averageRating up to the breakdowns fill AggregateRatingInfo, and the breakdown columns
        /// from ratingBreakdown1 onward stay dynamic.
        /// </summary>
        public Result<List<ItemRatingCategoryOverview>> GetItemRatingCategories(Guid itemId, int languageId,
                                                                                bool includeCategoriesWithNoRatings = true,
                                                                                bool includeTrainingUsersFromAllMandators = false)
        {
            const string spName = "sp_GetItemRatingCategories";

            using (var cn = Veldabex.DataAccess.Database.CreateConnection())
            {
                cn.Open();
                try
                {
                    var result = cn.Query<ItemRatingCategoryOverview, AggregateRatingInfo, dynamic, ItemRatingCategoryOverview>(spName, (overview, ratingInfo, breakdowns) =>
                    {
                        if (ratingInfo.TotalRatings > 0) // otherwise all the breakdowns are NULL
                        {
                            List<decimal> percentages = new List<decimal>{
                                            (decimal)breakdowns.ratingBreakdown1,
                                            (decimal)breakdowns.ratingBreakdown2,
                                            (decimal)breakdowns.ratingBreakdown3,
                                            (decimal)breakdowns.ratingBreakdown4,
                                            (decimal)breakdowns.ratingBreakdown5
                                        };

                            // The five raw breakdown values and a target of 100 are passed to
                            // CommonHelper.GetPerfectRoundingPercentages, and the returned list is
                            // stored by position below.
                            List<decimal> perfectlyRoundedPercentages = CommonHelper.GetPerfectRoundingPercentages(percentages, 100);

                            for (var i = 1; i <= 5; i++)
                            {
                                // List element i-1 is stored under key i, so position 0 lands in
                                // RatingBreakdown[1] and position 4 in RatingBreakdown[5]; the int
                                // cast drops any fractional part.
                                ratingInfo.RatingBreakdown[i] = (int)perfectlyRoundedPercentages[i - 1];
                            }
                        }
                        // The rating info is attached even when TotalRatings is 0, in which case
                        // RatingBreakdown keeps whatever values it already had.
                        overview.RatingInfo = ratingInfo;
                        return overview;
                    }, new
                    {
                        itemId,
                        languageId,
                        includeCategoriesWithNoRatings,
                        includeTrainingUsersFromAllMandators,
                    }, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure, splitOn: "averageRating,ratingBreakdown1").ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var msg = $"SQL Exception occurred when executing '{spName}'";
                    Log.Error(msg, ex);
                    return Result.Fail<List<ItemRatingCategoryOverview>>(msg);
                }
            }
        }

        /// <summary>
        /// Fetches the user and item rows for the rating notifier, passing the codekeys of the
        /// initial notification mail and of the reminder mail as NVarChar parameters, and returns
        /// the first table of the result.
        /// </summary>
        public static DataTable GetUsersItemsReadyForRating(string initialNotificationMailCodekey,
                                                            string reminderMailCodekey)
        {
            var parameters = new List<SqlParameter>()
                {
                    new SqlParameter("@initialNotificationMailCodekey", SqlDbType.NVarChar)
                    {
                        Value = initialNotificationMailCodekey
                    },
                    new SqlParameter("@reminderMailCodekey", SqlDbType.NVarChar)
                    {
                        Value = reminderMailCodekey
                    }
                };

            using (Veldabex.DataAccess.DbAccess access = new Veldabex.DataAccess.DbAccess())
            {
                return access.GetDataSetRows("sp_UsersItemsForRatingNotifier", parameters).Tables[0];
            }
        }

        /// <summary>
        /// Lists the week counts offered for rating availability, from 1 up to at most 8.
        /// </summary>
        public List<int> GetRatingAvailableWeeks(int? mandatorRatingAvailabilityWeeks)
        {
            List<int> result = new List<int>();
            // Without a mandator setting, the list runs from 1 to 8; otherwise it stops one short
            // of the setting. For example, 5 gives 1 to 4, 12 is capped at 1 to 8, and 1 or less
            // gives an empty list.
            int maxWeeks = mandatorRatingAvailabilityWeeks == null ? 8 : Math.Min(8, mandatorRatingAvailabilityWeeks.Value - 1);
            for (int i = 1; i <= maxWeeks; i++)
                result.Add(i);
            return result;
        }
    }
}
