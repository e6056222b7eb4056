/*
 * Static data-access helpers for learning items: each method builds parameters, calls one stored
 * procedure or function, and turns the result into a DataRow, DataTable, list or bool. Older
 * methods pass SqlParameter lists to DbAccess and close it in finally or through using, while
 * newer ones send Dapper DynamicParameters over a connection from Database.CreateConnection.
 * Optional filters are added only when a value is given, so the procedure's own defaults apply
 * otherwise. Paged listings take a cursor position and page size and hand the total row count back
 * through a ref argument. DeleteItem runs the delete, then removes search results, then notifies
 * requesting users through SendMails, and the title helpers build on GetItemData.
 */
namespace Veldabex.BizObjects
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

	public sealed partial class BOItems : DataAccess.IItemData
	{
        /// <summary>
        /// Stores per-unit rights for an item in one call. The dictionary is turned into a
        /// table-valued parameter of type dbo.typeGuidIntPairs with columns key and value, and
        /// mandatorId goes through as null when omitted. For example, one entry whose right has
        /// integer value 2 becomes the single row (its Guid, 2).
        /// </summary>
        public static void SaveItemOUPermissions(System.Guid item_id, System.Collections.Generic.Dictionary<System.Guid, Core.Enums.Right> permissions, System.Guid? mandatorId = null)
        {
            string sql = "sp_SaveItemOUPermissions";
            // The enum values are cast to int first so the pair table is built from plain integer
            // values rather than enum values.
            var p = new Dapper.DynamicParameters(new
            {
                item_id = item_id,
                ou_rights = Dapper.SqlMapper.AsTableValuedParameter(Veldabex.DataAccess.DbUtil.ConvertPairsToDataTable(permissions.ToDictionary(item => item.Key, item => (int)item.Value), "key", "value"), "dbo.typeGuidIntPairs"),
                mandator_id = mandatorId
            });
            // The procedure writes @version back. Dapper fills output parameters only after the
            // command has run, so Get must stay after the Query call.
            p.Add("@version", dbType: System.Data.DbType.Int32, direction: System.Data.ParameterDirection.Output);
            using (var conn = Veldabex.DataAccess.Database.CreateConnection())
            {
                try
                {
                    // The rows returned by Query are discarded; only the output parameter is read.
                    // Dapper opens the still-closed connection for the call and closes it
                    // afterwards.
                    Dapper.SqlMapper.Query(conn, sql, p, commandType: System.Data.CommandType.StoredProcedure, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout);
                    var versionResult = p.Get<int>("@version");
                }
                catch (System.Exception e)
                {
                    // The exception is logged and rethrown with a bare throw, keeping its stack
                    // trace; the using block still disposes the connection.
                    log.Error(e);
                    throw;
                }
            }
        }

        public static List<int> GetRecertificationExcludedTargetGroups(System.Guid item_id, int version = 0)
        {
            var parameterList = new List<System.Data.SqlClient.SqlParameter>();

            parameterList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            if (version != 0)
            {
                parameterList.Add(new System.Data.SqlClient.SqlParameter("@version", version));
            }
            // using disposes DbAccess here, whereas most other methods in this class call
            // CloseConnection in a finally block.
            using (var db = new Veldabex.DataAccess.DbAccess())
            {

                var dataSet = db.GetDataSetRows("sp_GetRecertificationExcludedTargetGroups", parameterList);


                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    // GetInt is given 0 as its fallback, so a row whose targetGroup_id cannot be
                    // read as an int contributes 0 to the list.
                    return dataSet.Tables[0].AsEnumerable().Select(row => WELRODOR.Utils.CommonHelper.GetInt(row["targetGroup_id"], 0)).ToList();
                }
            }
            return new List<int>();
        }

        /// <summary>
        /// Paged preview of users affected by recertification exclusions. maxRecordsInDatabase goes
        /// in and comes back through one InputOutput parameter, so the caller's value is sent and
        /// then replaced by the procedure's count.
        /// </summary>
        public static List<Model.AdminTool.ContentManagement.UserTargetGroupResultRecord> GetRecertificationExcludedUsers(System.Guid? item_id,
            List<int> excludedTargetGroups,
            string globalSearch,
            BOUser.SortSpec sortSpec,
            int? cursorPos,
            int? recordsPerPage,
            ref int maxRecordsInDatabase)
        {
            List<Model.AdminTool.ContentManagement.UserTargetGroupResultRecord> resultList = new List<Model.AdminTool.ContentManagement.UserTargetGroupResultRecord>();

            List<System.Data.SqlClient.SqlParameter> parameterList = new List<System.Data.SqlClient.SqlParameter>();

            parameterList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            parameterList.Add(Veldabex.DataAccess.DbUtil.Param("@excludedTargetGroups", excludedTargetGroups));
            parameterList.Add(new System.Data.SqlClient.SqlParameter("@sortSpec", (int)sortSpec));

            // A search is sent only for a non-empty string. It is split into two patterns, and
            // both go out together as @pattern1 and @pattern2.
            if (!string.IsNullOrEmpty(globalSearch))
            {
                var splitPattern = Veldabex.DataAccess.DbUtil.SplitSeachPattern(globalSearch, true);
                parameterList.Add(new System.Data.SqlClient.SqlParameter("@pattern1", splitPattern.Item1));
                parameterList.Add(new System.Data.SqlClient.SqlParameter("@pattern2", splitPattern.Item2));
            }
            // Both null and -1 mean "no value", and the parameter is then omitted. For example,
            // cursorPos -1 with recordsPerPage 20 sends only @recordsPerPage.
            if (cursorPos != null && cursorPos != -1)
            {
                parameterList.Add(new System.Data.SqlClient.SqlParameter("@cursorPos", cursorPos));
            }
            if (recordsPerPage != null && recordsPerPage != -1)
            {
                parameterList.Add(new System.Data.SqlClient.SqlParameter("@recordsPerPage", recordsPerPage));
            }

            // The output value can be read only after GetDataSetRows has run, which happens
            // further down.
            System.Data.SqlClient.SqlParameter recordsInDatabase = new System.Data.SqlClient.SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            recordsInDatabase.Direction = System.Data.ParameterDirection.InputOutput;
            parameterList.Add(recordsInDatabase);


            using (var db = new Veldabex.DataAccess.DbAccess())
            {

                var dataSet = db.GetDataSetRows("sp_GetRecertificationExcludedUsersPreview", parameterList);


                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    // If the value is DBNull, ToString yields an empty string, TryParse fails and
                    // sets the count to 0. When no table comes back this line is skipped and the
                    // caller's value stays unchanged.
                    Int32.TryParse(recordsInDatabase.Value.ToString(), out maxRecordsInDatabase);

                    foreach (System.Data.DataRow dr in dataSet.Tables[0].Rows)
                    {
                        // Each row becomes one record whose target-group list always holds two
                        // entries: the targetGroups string first, then first2targetGroups.
                        resultList.Add(new Model.AdminTool.ContentManagement.UserTargetGroupResultRecord(
                             WELRODOR.Utils.CommonHelper.GetInt(dr["user_id"]),
                             dr["login"].ToString(),
                             dr["firstname"].ToString(),
                             dr["lastname"].ToString(),
                             new System.Collections.Generic.List<Model.AdminTool.ContentManagement.MiniTargetGroupRecord>() {
                           new Model.AdminTool.ContentManagement.MiniTargetGroupRecord(dr["targetGroups"].ToString()),
                           new Model.AdminTool.ContentManagement.MiniTargetGroupRecord(dr["first2targetGroups"].ToString()) })
                        );
                    }
                    return resultList;
                }
            }
            // A new empty list is returned when no result table came back.
            return new List<Model.AdminTool.ContentManagement.UserTargetGroupResultRecord>();
        }
        

        /// <summary>
        /// Deletes an item as the current user. It returns false when the procedure reports 1, and
        /// true after search results are removed and requesting users have been mailed.
        /// Mandator.CombineModules is sent as 1 or 0.
        /// </summary>
        public static bool DeleteItem(
            AppUser currentUser,
            System.Guid item_id
        )
        {
            var mandatorId = currentUser.Mandator.Id;
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUser.UserId });
            paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@combineModules", currentUser.Mandator.CombineModules ? 1 : 0));
            try
            {
                // A return value of exactly 1 is the only failure signal; every other value is
                // taken as success.
                var returnValue = db.Execute("sp_DeleteItem", paramList);

                if (returnValue == 1)
                {
                    // handle error
                    return false;
                }
                else
                {
                    // This runs only after a successful delete: search results go first, then the
                    // mails. An exception from either call propagates to the caller, and the
                    // finally block still closes the connection.
                    BOSearch.DeleteSearchResultsPhysical(item_id);
                    BOItems.SendMails(item_id, currentUser.Mandator);
                }
            }
            finally
            {
                // This runs on every path, including the early return false and any exception.
                db.CloseConnection();
            }
            return true;
        }

        /// <summary>
        /// Mails every user that sp_GetUsersRequestingItem returns for the item. For each user it
        /// builds a booking context in the Requested state and sends the mail that the factory
        /// picks for the delete command key.
        /// </summary>
        private static void SendMails(System.Guid item_id, Mandator mandator)
        {
            Mail.ItemMailFactory factory = new Mail.ItemMailFactory();
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            try
            {
                var dataSet = db.GetDataSetRows("sp_GetUsersRequestingItem", paramList);
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    foreach (System.Data.DataRow dr in dataSet.Tables[0].Rows)
                    {
                        var userId = WELRODOR.Utils.CommonHelper.GetInt(dr["user_id"], 0);
                        // When the row has no usable Language_ID, the mandator's default language
                        // is used instead.
                        var languageId = WELRODOR.Utils.CommonHelper.GetInt(dr["Language_ID"], mandator.DefaultLanguageId);
                        var mandatorId = WELRODOR.Utils.CommonHelper.GetGuid(dr["mandator_id"]);
                        var userEmail = dr["descUserCn"].ToString();
                        // userId is passed twice, at both user positions of the context, and the
                        // last argument is an empty string.
                        ItemBooking.ItemBookingContext bookingContext = new ItemBooking.ItemBookingContext(userId, languageId, item_id,
                            Core.Enums.BookingState.Requested, mandatorId, userId, userEmail, String.Empty);
                        ItemBooking.Actions.ItemActionContext actionContext = new ItemBooking.Actions.ItemActionContext(bookingContext);
                        // The recipient comes from the booking context built above.
                        factory.GetMailSender("AdminTool.Inhalt.Command.DELETE", actionContext).SendEmail(bookingContext.MailRecipient, null, userId);
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged and nothing is rethrown, so DeleteItem still returns
                // true. Because the loop sits inside the try, one failing user stops mails to
                // everyone after them.
                log.Error(e.Message);
            }
            finally
            {
                db.CloseConnection();
            }
        }

		public static System.Data.DataRow GetItemData(Guid item_id)
		{
            return BOItems.GetItemData(item_id, null);
        }

        /// <summary>
        /// Returns the learner title, followed by a date range in parentheses for items of type 2.
        /// An empty Guid skips the null and type checks and reads the title straight from whatever
        /// GetItemData returns.
        /// </summary>
        public static string GetItemTitleWithDateForLearnersById(Guid item_id)
        {
            if (item_id.Equals(Guid.Empty))
            {
                return Veldabex.DataAccess.DbUtil.GetColumnValue<string>(BOItems.GetItemData(item_id), Columns.TitleForLearners);
            }
            var objItemData = BOItems.GetItemData(item_id);
            // A missing or ambiguous item gives an empty string rather than null.
            if (objItemData == null)
            {
                return String.Empty;
            }
            // The fallback 100 makes a missing itemType_id take the plain-title branch, because it
            // can never equal 2.
            if (WELRODOR.Utils.CommonHelper.GetInt(objItemData["itemType_id"], 100) != 2)
            {
                return Veldabex.DataAccess.DbUtil.GetColumnValue<string>(objItemData, Columns.TitleForLearners);
            }
            // The raw start and end cells are passed straight to the formatter, DBNull included.
            var timeRange = WELRODOR.Utils.DateFormatting.DateRangeFormatter.FormatDateRange(objItemData["startDate"], objItemData["endDate"]);
            // For example, title "Safety" and a formatted range "R" give "Safety (R)". A DBNull
            // title formats as an empty string.
            return String.Format("{0} ({1})", objItemData[Columns.TitleForLearners], timeRange);
        }
        
        public static string GetItemTitleForLearnersById(Guid item_id)
        {
             // Any null-row handling is left to GetColumnValue, because GetItemData returns null
             // when the item is not found.
             return Veldabex.DataAccess.DbUtil.GetColumnValue<string>(BOItems.GetItemData(item_id), Columns.TitleForLearners); 
        }

         public static string GetItemTitleById(Guid item_id)
        {
             // Same lookup as above, but it reads the internal Title column instead of the learner
             // title.
             return Veldabex.DataAccess.DbUtil.GetColumnValue<string>(BOItems.GetItemData(item_id), Columns.Title); 
        }

        public static int? GetLastValidVersion(Guid item_id, DateTime? date)
        {
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));

            if (date.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@created", date.Value));
            }

            try
            {
                System.Data.DataTable dtItem = db.GetDataSetRows("sp_GetLastValidMainVersion", paramList).Tables[0];
                if (dtItem != null && dtItem.Rows.Count == 1)
                {
                    System.Data.DataRow dr = dtItem.Rows[0];
                    // With fallback 0, a row whose itemVersion is null gives 0, not null.
                    return WELRODOR.Utils.CommonHelper.GetInt(dr["itemVersion"], 0);
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Loads one item row. version, a user_id above 0 and session_id are each sent only when
        /// given. Any row count other than exactly 1 gives null. The returned row belongs to its
        /// in-memory DataTable, so it can still be read after the connection closes.
        /// </summary>
        public static System.Data.DataRow GetItemData(Guid item_id, int? version, int user_id = 0, Guid? session_id = null )
		{
			Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

			System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
			paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
			if (version != null)
			{
				paramList.Add(new System.Data.SqlClient.SqlParameter("@version", version));
			}
			// A user_id of 0 or below is treated as "no user" and is not sent.
			if (user_id > 0)
			{
				paramList.Add(new System.Data.SqlClient.SqlParameter("@user_id", user_id));
			}
            if ( session_id != null )
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@session_id", session_id));
            }
			try
			{
                System.Data.DataTable dtItem = db.GetDataSetRows("sp_GetItemData", paramList).Tables[0];
                if (dtItem != null && dtItem.Rows.Count == 1)
                {
                    System.Data.DataRow dr = dtItem.Rows[0];
                    return dr;
                }
            }
            finally
			{
				db.CloseConnection();
			}
			return null;

        }

        /// <summary>
        /// Same single-row pattern as GetItemData, but it uses sp_GetItemInfoBase and takes only
        /// the item and an optional version.
        /// </summary>
        public static System.Data.DataRow GetItemInfoBaseProperties(Guid item_id, int? version)
        {
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            if (version != null)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@version", version));
            }
            
            try
            {
                System.Data.DataTable dtItem = db.GetDataSetRows("sp_GetItemInfoBase", paramList).Tables[0];
                if (dtItem != null && dtItem.Rows.Count == 1)
                {
                    System.Data.DataRow dr = dtItem.Rows[0];
                    return dr;
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;

        }

        public static List<Guid> GetItemByTag(Guid mandator_id, string tag)
        {
            var p = new Dapper.DynamicParameters(new
            {
                mandator_id,
                tag,
            });
            using (var conn = Veldabex.DataAccess.Database.CreateConnection())
            {
                // The connection is opened explicitly; the using block closes and disposes it.
                conn.Open();
                return Dapper.SqlMapper.Query<Guid>(conn, "sp_GetItemByTag", p, commandType: System.Data.CommandType.StoredProcedure, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout).ToList();
            }
        }

        /// <summary>
        /// Dapper sends the itemType enum as its underlying integer value.
        /// </summary>
        public static List<Guid> GetItemByTitle(Guid mandator_id, string title, Core.Enums.ItemType itemType)
        {
            var p = new Dapper.DynamicParameters(new
            {
                mandator_id,
                title,
                itemType
            });
            using (var conn = Veldabex.DataAccess.Database.CreateConnection())
            {
                conn.Open();
                return Dapper.SqlMapper.Query<Guid>(conn, "sp_GetItemByTitle", p, commandType: System.Data.CommandType.StoredProcedure, commandTimeout: Veldabex.DataAccess.Database.CommandTimeout).ToList();
            }
        }

        /// <summary>
        /// Paged item listing with filters. Each nullable flag is left out when null and sent as 1
        /// or 0 otherwise. The defaults (not deleted, scorable, in the education catalog, education
        /// offers excluded) therefore filter unless the caller passes null. The total count comes
        /// from the TotalCount column of the first row.
        /// </summary>
        public static System.Data.DataTable GetItems(
            System.Guid mandatorId,
            int currentUserId,
            bool trainingsMultiMandator,
            Core.Enums.ItemType itemType,
            string searchFilter,
            string tagFilter,
            string orderBy,
            int? cursorPos,
            int? recordsPerPage,
            ref int maxRecordsInDatabase,
            bool? isExternalItem,
            bool? isDeletedItem = false,
            bool? isScorable = true,
            bool? isAvailableForEduCatalog = true,
            bool? isExcludedEduOffer = false,
            List<System.Guid> onlyAssignedItems = null)
        {

            // This runs even for an empty filter, so both pattern parameters are always sent.
            var searchPattern = Veldabex.DataAccess.DbUtil.SplitSeachPattern(searchFilter, true);

            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", mandatorId));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });
            paramList.Add(new System.Data.SqlClient.SqlParameter("@trainingsMultiMandator", trainingsMultiMandator));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@pattern1", searchPattern.Item1));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@pattern2", searchPattern.Item2));
            // ItemType.All leaves out the type filter, so every type is listed.
            if (itemType != Core.Enums.ItemType.All)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@itemType_id", (int)itemType));
            }

            if (!string.IsNullOrEmpty(tagFilter))
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@tagFilter", tagFilter));
            }

            if (!String.IsNullOrEmpty(orderBy))
            {
                // orderBy is lowercased before it is sent.
                paramList.Add(new System.Data.SqlClient.SqlParameter("@orderBy", orderBy.ToLower()));
            }

            if (cursorPos != null && cursorPos != -1)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@cursorPos", cursorPos));
            }

            if (recordsPerPage != null && recordsPerPage != -1)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@recordsPerPage", recordsPerPage));
            }

            if (isExternalItem.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isExternalItem", isExternalItem.Value ? 1 : 0));
            }
        	if (isDeletedItem.HasValue)
        	{
        	    paramList.Add(new System.Data.SqlClient.SqlParameter("@isDeletedItem", isDeletedItem.Value ? 1 : 0));
        	}

            if (isScorable.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isScorable", isScorable.Value ? 1 : 0));
            }

            if (isAvailableForEduCatalog.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isAvailableForEduCatalog", isAvailableForEduCatalog.Value ? 1 : 0));
            }

            if (isExcludedEduOffer.HasValue)
            {
                // isExcludedEduOffer goes to the procedure under the different name
                // @excludeEduOffer.
                paramList.Add(new System.Data.SqlClient.SqlParameter("@excludeEduOffer", isExcludedEduOffer.Value ? 1 : 0));
            }

            // An empty list behaves like null: no restriction to assigned items is sent.
            if (onlyAssignedItems != null && onlyAssignedItems.Count > 0)
            {
                paramList.Add(Veldabex.DataAccess.DbUtil.Param("@assignedItems", onlyAssignedItems));
            }


            try
            {
                // The count is reset before the call, so an exception or an empty result leaves
                // the caller with 0. For example, a page of 3 rows whose TotalCount is 57 sets 57
                // and returns those 3 rows.
                maxRecordsInDatabase = 0;
                var data = db.GetDataSetRows("sp_GetItems", paramList);

                if (data != null && data.Tables.Count > 0)
                {
                    if (data.Tables[0].Rows.Count > 0)
                    {
                        maxRecordsInDatabase = WELRODOR.Utils.CommonHelper.GetInt(data.Tables[0].Rows[0]["TotalCount"], 0);
                    }
                    return data.Tables[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }
            // null means no result table at all, which is different from an empty table with zero
            // rows.
            return null;

		}

        /// <summary>
        /// Same paging and flag handling as GetItems, but with no user or external flag. Instead it
        /// takes separate internal and external type lists. Both lists must be non-null, because
        /// Select is called on them unconditionally.
        /// </summary>
        public static System.Data.DataTable GetAvailableItemsForCorrection(
            System.Guid mandatorId,
            bool trainingsMultiMandator,
            List<Core.Enums.ItemType> internalItemTypes,
            List<Core.Enums.ItemType> externalItemTypes,
            string searchFilter,
            string tagFilter,
            string orderBy,
            int? cursorPos,
            int? recordsPerPage,
            ref int maxRecordsInDatabase,
            bool? isDeletedItem = false,
            bool? isScorable = true,
            bool? isAvailableForEduCatalog = true,
            bool? isExcludedEduOffer = false)
        {

            var searchPattern = Veldabex.DataAccess.DbUtil.SplitSeachPattern(searchFilter, true);

            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", mandatorId));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@trainingsMultiMandator", trainingsMultiMandator));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@pattern1", searchPattern.Item1));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@pattern2", searchPattern.Item2));
            // Each type list is converted to ints and wrapped in a one-column DataTable named
            // value.
            paramList.Add(new System.Data.SqlClient.SqlParameter("@internalItemTypes", Veldabex.DataAccess.DbUtil.ConvertToDataTable(internalItemTypes.Select(it => ((int)it)).ToList(), "value")));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@externalItemTypes", Veldabex.DataAccess.DbUtil.ConvertToDataTable(externalItemTypes.Select(it => ((int)it)).ToList(), "value")));

            if (!string.IsNullOrEmpty(tagFilter))
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@tagFilter", tagFilter));
            }

            if (!String.IsNullOrEmpty(orderBy))
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@orderBy", orderBy.ToLower()));
            }

            if (cursorPos != null && cursorPos != -1)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@cursorPos", cursorPos));
            }

            if (recordsPerPage != null && recordsPerPage != -1)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@recordsPerPage", recordsPerPage));
            }


            if (isDeletedItem.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isDeletedItem", isDeletedItem.Value ? 1 : 0));
            }

            if (isScorable.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isScorable", isScorable.Value ? 1 : 0));
            }

            if (isAvailableForEduCatalog.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isAvailableForEduCatalog", isAvailableForEduCatalog.Value ? 1 : 0));
            }

            if (isExcludedEduOffer.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@excludeEduOffer", isExcludedEduOffer.Value ? 1 : 0));
            }


            try
            {
                maxRecordsInDatabase = 0;
                var data = db.GetDataSetRows("sp_GetAvailableItemsForCorrection", paramList);

                if (data != null && data.Tables.Count > 0)
                {
                    

                    if (data.Tables[0].Rows.Count > 0)
                    {
                        maxRecordsInDatabase = WELRODOR.Utils.CommonHelper.GetInt(data.Tables[0].Rows[0]["TotalCount"], 0);
                    }
                    return data.Tables[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }
            return null;

        }

		/// <summary>
		/// Liefert alle zum Item gehörenden Versionen.
		/// </summary>
		/// <param name="item_id"></param>
		/// <returns>DataTable mit den Versionen</returns>
		public static System.Data.DataTable GetItemVersions(Guid item_id)
        {
		    // The DbAccess is released by using. A missing result table would throw at Tables[0]
		    // rather than return null.
		    using (var db = new Veldabex.DataAccess.DbAccess())
		    {
                var paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
                paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
                return db.GetDataSetRows("sp_GetItemVersions", paramList).Tables[0];
            }
        }

        /// <summary>
        /// Returns the tutors for the item, scoped to the current user's mandator.
        /// </summary>
        public static System.Data.DataTable GetItemTutors(AppUser currentUser, Guid item_id)
        {
            Guid mandatorId = currentUser.Mandator.Id;

            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();

            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));
            paramList.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", mandatorId));

            try
            {
                var dataSet = db.GetDataSetRows("sp_GetItemTutors", paramList);

                // The first table is returned as is. The finally block still closes the connection
                // after the return value has been taken.
                return dataSet.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Asks fn_IsUserExcludedFromRecertification for the item and user. A null result counts as
        /// not excluded, and any positive value counts as excluded; for example, 0 gives false and
        /// 1 gives true.
        /// </summary>
        public static bool IsUserExcludedFromRecertification(Guid item_id, int user_id)
        {

            using (var db = new Veldabex.DataAccess.DbAccess())
            {

                var paramList = new List<System.Data.SqlClient.SqlParameter>();

                paramList.Add(new System.Data.SqlClient.SqlParameter("@user_id", user_id));
                paramList.Add(new System.Data.SqlClient.SqlParameter("@item_id", item_id));

                var result = db.ExecuteNullableResult("fn_IsUserExcludedFromRecertification", paramList);
                return (result is null) ? false : result > 0;
            }
        }
        /// <summary>
        /// Liefert alle Itemtypen.
        /// </summary>
        /// <returns>DataTable mit den Datensätzen</returns>
        public static System.Data.DataTable SelectItemTypes(
            bool? isScorable,
            bool? isExpirable,
            bool? isCertifiable)
        {
            // Each of the three optional flags is sent as 1 or 0 only when set, so passing all
            // nulls returns every item type. Convert.ToInt32 leaves the already-int values
            // unchanged.
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();

            if (isScorable.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isScorable", Convert.ToInt32(isScorable.Value ? 1 : 0)));
            }

            if (isExpirable.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isExpirable", Convert.ToInt32(isExpirable.Value ? 1 : 0)));
            }

            if (isCertifiable.HasValue)
            {
                paramList.Add(new System.Data.SqlClient.SqlParameter("@isCertifiable", Convert.ToInt32(isCertifiable.Value ? 1 : 0)));
            }

            try
            {
                var dataSet = db.GetDataSetRows("sp_GetItemTypes", paramList);
                // null is returned when there is no result table, and the connection is still
                // closed by the finally block.
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    return dataSet.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Liefert alle Lernarten
        /// </summary>
        /// <returns></returns>
		public static System.Data.DataTable SelectLearningTypes()
        {
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();

            try
            {
                // The procedure takes no parameters; the empty list is still passed to
                // GetDataSetRows.
                var dataSet = db.GetDataSetRows("sp_GetLearningTypes", paramList);
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    return dataSet.Tables[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }

        }

        /// <summary>
        /// Liefert eine Lernart
        /// </summary>
        /// <returns></returns>
		public static System.Data.DataRow SelectLearningType(int id)
        {
            Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
            System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();
            paramList.Add(new System.Data.SqlClient.SqlParameter("@id", id));

            try
            {
                var dataSet = db.GetDataSetRows("sp_GetLearningType", paramList);
                // With several rows, only the first is returned; with none, the method returns
                // null.
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    return dataSet.Tables[0].Rows[0];
                }
                return null;
            }
            finally
            {
                db.CloseConnection();
            }

        }

		/// <summary>
		/// Liefert all die Items die durch die Suche erfasst werden.
		/// </summary>
		/// <returns>DataTable mit den Datensätzen</returns>
		public static System.Data.DataTable SearchableItems()
		{
			Veldabex.DataAccess.DbAccess db = new Veldabex.DataAccess.DbAccess();
			System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> paramList = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();

			try
			{
				// Same no-parameter pattern as SelectLearningTypes, with null when no table is
				// returned.
				var dataSet = db.GetDataSetRows("sp_GetSearchablItemTypes", paramList);
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					return dataSet.Tables[0];
				}
				return null;
			}
			finally
			{
				db.CloseConnection();
			}
		}

    }
}
