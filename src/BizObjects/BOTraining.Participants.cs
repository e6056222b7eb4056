/*
 * Reads training participant data from SQL Server stored procedures for the BOTraining class. The
 * DataTable methods build SqlParameter lists, run a procedure through DbAccess.GetDataSetRows and
 * return its first table or null. Their paging totals come either from an output parameter or from
 * a TotalCount column. The Dapper methods open a connection from Database.CreateConnection, map
 * rows to typed objects and wrap them in Result. A SqlException there is logged and turned into a
 * failed Result. Lists of integer ids go to the procedures as single-column table-valued
 * parameters built by DbUtil.ConvertToDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.Core;
using Veldabex.DataAccess;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.WaitingListAdvancement;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking;
using Dapper;
using Veldabex.BizObjects.Mail;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        /// <summary>
        /// Get all user which may be assigned to a training
        /// </summary>
        /// <param name="current_user_id">current userId (null not allowed)</param>
        /// <param name="mandator_id">actual mandator (null not allowed)</param>
        /// <param name="maxRecordsInDatabase">Number of total hits</param>
        /// <param name="training_id">training id (null allowed)</param>
        /// <param name="hotel_id">hotel id (null allowed)</param>        
        /// <param name="addByTitle">addby title</param>
        /// <param name="userNameIgnore">ignore the username filter string</param>
        /// <param name="userName">username</param>
        /// <param name="logonNameIgnore">ignore the logonname filter string</param>
        /// <param name="logonName">logonName</param>
        /// <param name="divisionIgnore">ignore the divison filter string</param>
        /// <param name="division">remcode</param>
        /// <param name="officeIgnore">ignore the office filter string</param>
        /// <param name="office">office</param>
        /// <param name="activeParticipants">get all non selected users</param>
        /// <param name="allPotentialParticipants">get all potential participants</param>                
        /// <param name="onlyPassed">only users who passed the precondition</param>                
        /// <param name="onlyWithFeedback">only users with feedback</param>                
        /// <param name="targetGroup_id">target group id (null allowed)</param>                       
        /// <param name="targetGroupIds">list of assigned target group ids</param>
        /// <param name="sortOrder">How to sort the output</param>
        /// <param name="cursorPos">Offset of the returned set</param>
        /// <param name="maxRecords">Max number of returned value</param>                
        /// <param name="isAuthorizedForAllTgsContent">Defines if the user has the permission to view assigned users with Tgs which are not within 
        ///                                            the share of branches. Only makes sense, if the user is allowed to view OUs outside his assigned office.</param>
        /// <param name="includeOnlyOULeafManagers">Defines if the user is only leaf manager</param>
        /// <returns></returns>
        public static DataTable GetUsersForTraining(int current_user_id, 
                                                    Guid mandator_id,                                                            
                                                    bool multiMandator,
                                                    Guid? training_id, 
                                                    Guid? hotel_id,                                                            
                                                    bool addByTitle, 
                                                    bool userNameIgnore, string userName, 
                                                    bool logonNameIgnore, string logonName, 
                                                    bool divisionIgnore, string division, 
                                                    bool officeIgnore, string office, 
                                                    bool activeParticipants,
                                                    bool allPotentialParticipants, 
                                                    bool onlyPassed, 
                                                    bool onlyWithFeedback, 
                                                    int? targetGroup_id,               
                                                    List<Guid> orgUnitIds, 
                                                    List<int> targetGroupIds, 
                                                    bool isAuthorizedForAllTgsContent,                                                   
                                                    bool includeOnlyOULeafManagers,
                                                    BOUser.SortSpec sortOrder, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase,
                                                    string globalSearch = null)
        {

            // userName, division and office are replaced by whatever Database.GetSearchFilter
            // returns. The null checks further down test these returned values, so those values
            // decide whether each filter parameter is sent. logonName is passed through unchanged.
            userName = Database.GetSearchFilter(userName);
            division = Database.GetSearchFilter(division);
            office = Database.GetSearchFilter(office);
            
            // DbUtil.SplitSeachPattern turns the free-text globalSearch into the two values sent
            // as @pattern1 and @pattern2. With the default null, the call still receives null.
            var (searchCriteria1, searchCriteria2) = DbUtil.SplitSeachPattern(globalSearch);
            // Through this output parameter the procedure reports the total number of matches,
            // independent of cursorPos and maxRecords. After the call it is copied into the ref
            // argument.
            var maxRecordsInDatabaseParam = new SqlParameter("@maxRecordsInDatabase", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output
            };

            // These parameters are always sent. Booleans become 1 or 0, org unit ids go through
            // DbUtil.Param, and sortOrder is sent as the integer value of BOUser.SortSpec.
            List<SqlParameter> sqlParams = new List<SqlParameter>()
            {

            new SqlParameter("@current_user_id", SqlDbType.Int) { Value = current_user_id },
            new SqlParameter("@mandator_id", mandator_id),
            new SqlParameter("@multiMandator",multiMandator ? 1 : 0),
            new SqlParameter("@pattern1", searchCriteria1),
            new SqlParameter("@pattern2", searchCriteria2),
            
            // filter
            new SqlParameter("@activeParticipants",activeParticipants ? 1 : 0),
            new SqlParameter("@allPotentialParticipants",allPotentialParticipants ? 1 : 0),
            new SqlParameter("@onlyPassed", onlyPassed ? 1 : 0),
            new SqlParameter("@onlyWithFeedback", onlyWithFeedback ? 1 : 0),
            DbUtil.Param("@orgUnitIds", orgUnitIds),
            // Sorting
            new SqlParameter("@sortOrder", (int)sortOrder),
            maxRecordsInDatabaseParam};

            // The optional ids are added only when they have a value. When they are absent the
            // parameter is not sent at all, rather than sent as a database null.
            if (training_id.HasValue)
            {
                sqlParams.Add(new SqlParameter("@training_id", training_id.Value));
            }

            if (hotel_id.HasValue)
            {
                sqlParams.Add(new SqlParameter("@hotel_id", hotel_id.Value));
            }
            // Each Ignore flag is always sent, but its filter string is sent only when it is
            // non-null, so the procedure can receive a flag without the matching string.
            sqlParams.Add(new SqlParameter("@addByTitle", addByTitle ? 1 : 0));
            sqlParams.Add(new SqlParameter("@userNameIgnore", userNameIgnore ? 1 : 0));
            
            if (userName != null)
            {
                sqlParams.Add(new SqlParameter("@userName", userName));
            }
            sqlParams.Add(new SqlParameter("@logonNameIgnore", logonNameIgnore ? 1 : 0));
            if (logonName != null)
            {
                sqlParams.Add(new SqlParameter("@logonName", logonName));
            }
            sqlParams.Add(new SqlParameter("@divisionIgnore", divisionIgnore ? 1 : 0));
            if (division != null)
            {
                sqlParams.Add(new SqlParameter("@division", division));
            }
            sqlParams.Add(new SqlParameter("@officeIgnore", officeIgnore ? 1 : 0));
            if (office != null)
            {
                sqlParams.Add(new SqlParameter("@office", office));
            }

            // A zero or negative target group id counts as no filter. For example, targetGroup_id
            // = 0 adds no @targetGroup_id, and targetGroup_id = 5 sends 5.
            if (targetGroup_id.HasValue && targetGroup_id > 0)
            {
                sqlParams.Add(new SqlParameter("@targetGroup_id", targetGroup_id.Value));
            }

            // The list of assigned target groups is always sent through DbUtil.Param, even when a
            // single targetGroup_id was added above.
            sqlParams.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            sqlParams.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));

            // -1 marks "no offset": cursorPos = -1 leaves out @cursorPos, while cursorPos = 0
            // sends 0.
            if (cursorPos != -1)
            {
                sqlParams.Add(new SqlParameter("@cursorPos", cursorPos));
            }

            // Both null and -1 mean no page size. For example, maxRecords = 50 sends 50, while
            // maxRecords = -1 or null sends nothing.
            if (maxRecords.HasValue && maxRecords != -1)
            {
                sqlParams.Add(new SqlParameter("@maxRecords", maxRecords.Value));
            }
            // includeOnlyOULeafManagers is sent under the procedure parameter name
            // @childManagersOnly.
            sqlParams.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            // This DbAccess instance serves only this call. Its connection is closed in the
            // finally block whether the call succeeds or throws.
            DbAccess dba = new DbAccess();
            DataSet ds = null;

            try
            {
                ds = dba.GetDataSetRows("sp_GetUsersForTraining", sqlParams);
                // The output value is copied into the ref argument before the tables are checked,
                // so the count is updated even when no table comes back.
                maxRecordsInDatabase = Convert.ToInt32(maxRecordsInDatabaseParam.Value);
                // Only the first result table is handed back; any further tables in the set are
                // ignored. When the set is null or has no tables, execution falls through to
                // return null.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                // There is no catch here, so a failure in GetDataSetRows reaches the caller, but
                // only after this cleanup has closed the connection.
                if (ds != null)
                {
                    ds.Dispose();
                }
                dba.CloseConnection();
            }
            // Reached only when the procedure produced no result table.
            return null;
        }

        /// <summary>
        /// Lists the users of one training event under many filters, with paging and sorting. Each
        /// filter enum is sent as its integer value. Unlike GetUsersForTraining, the total hit
        /// count is read from the TotalCount column of the first returned row, not from an output
        /// parameter. The requesting user's id and security id are sent along with the filters.
        /// </summary>
        public static DataTable GetTrainingEventUserList(AppUser user, Guid mandator_id, bool multiMandator,
                                                         Guid training_id, string searchText,
                                                         string loginFilter, EmailFilterValues emailFilter,
                                                         BookingFilterValues bookingFilter,
                                                         List<int> bookingStatusCodes,
                                                         string divisionFilter, PreconditionFilterValues preconditionFilter,
                                                         AttendanceFilterValues attendanceFilter,
                                                         CreditpointsFilterValues creditpointsFilter, CertificateFilterValues certificateFilter,
                                                         ExpectationFilterValues expectationFilter, WELRODOR.Utils.Enumerations.YesNo userNoteAvailable,
                                                         bool skipOuTgFilter, List<Guid> orgUnitIds, List<int> targetGroupIds, List<int> selectedUserIds,
                                                         string orderBy, int sortOrder, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            // searchText is split into the two patterns the procedure receives as @pattern1 and
            // @pattern2.
            var (searchCriteria1, searchCriteria2) = DbUtil.SplitSeachPattern(searchText);

            // Any sortOrder other than 2 is sent as 1, so 0, 1 or 3 all become 1. cursorPos is
            // always sent here, even -1, unlike in GetUsersForTraining.
            List<SqlParameter> sqlParams = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@multiMandator", multiMandator ? 1 : 0),
                new SqlParameter("@training_id", training_id),                
                new SqlParameter("@pattern1", searchCriteria1),
                new SqlParameter("@pattern2", searchCriteria2),
                new SqlParameter("@emailFilter", (int)emailFilter),
                new SqlParameter("@bookingFilter", (int)bookingFilter),
                new SqlParameter("@preconditionFilter", (int)preconditionFilter),
                new SqlParameter("@attendanceFilter", (int)attendanceFilter),
                new SqlParameter("@creditpointsFilter", (int)creditpointsFilter),
                new SqlParameter("@certificateFilter", (int)certificateFilter),
                new SqlParameter("@expectationFilter", (int)expectationFilter),
                DbUtil.Param("@orgUnitIds", orgUnitIds),
                DbUtil.Param("@targetGroupIds", targetGroupIds),
                DbUtil.Param("@selectedUserIds", selectedUserIds),
                DbUtil.Param("@bookingStatusCodes", bookingStatusCodes),             
                new SqlParameter("@cursorPos", cursorPos),                                
                new SqlParameter("@sortOrder", sortOrder == 2 ? 2 : 1),
                new SqlParameter("@skipOuTgFilter", skipOuTgFilter ? 1 : 0),
                new SqlParameter("@requestingUser_id", user.UserId),
                new SqlParameter("@requestingUser_securityId", user.SecurityId),
                new SqlParameter("@userNotes", userNoteAvailable.GetHashCode()),

            };

            // null and empty strings are both left out, so passing "" does not filter on an empty
            // login name.
            if (!string.IsNullOrEmpty(loginFilter))
            {
                sqlParams.Add(new SqlParameter("@loginFilter", loginFilter));
            }

            // The same rule applies to the division filter: only non-empty text is sent.
            if (!string.IsNullOrEmpty(divisionFilter))
            {
                sqlParams.Add(new SqlParameter("@divisionFilter", divisionFilter));
            }

            // Any value is sent here, including -1; only null omits @maxRecords.
            if (maxRecords.HasValue)
            {
                sqlParams.Add(new SqlParameter("@maxRecords", maxRecords.Value));
            }

            // orderBy is lowercased before it is sent, so "LastName" arrives as "lastname".
            if (!string.IsNullOrEmpty(orderBy))
            {
                sqlParams.Add(new SqlParameter("@orderBy", orderBy.ToLower()));
            }

            DbAccess dba = new DbAccess();
            DataSet ds = null;

            try
            {
                ds = dba.GetDataSetRows("sp_GetTrainingEventUserList", sqlParams);

                if (ds != null && ds.Tables.Count > 0)
                {
                    // TotalCount is read from the first row only. When there are no rows,
                    // maxRecordsInDatabase keeps the value the caller passed in. 0 is the fallback
                    // value handed to CommonHelper.GetInt.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        maxRecordsInDatabase = CommonHelper.GetInt(ds.Tables[0].Rows[0]["TotalCount"], 0);
                    }

                    // The first table is returned even when it has no rows, so an empty result is
                    // an empty table, not null.
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                // The connection is closed on every path, including when GetDataSetRows throws.
                dba.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Get all users assigned to a training 
        /// </summary>
        /// <param name="mandator_id">actual mandator (null not allowed)</param>
        /// <param name="training_id">training id (null not allowed)</param>        
        /// <returns></returns>
        public static DataTable GetTrainingEventUsersOutsideOUassignment(Guid mandator_id, Guid training_id)
        {
            // Only the mandator and the training identify the request. Without paging or filters,
            // the whole first table of the procedure is returned.
            List<SqlParameter> sqlParams = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@training_id", training_id)
            };

            DbAccess dba = new DbAccess();
            DataSet ds = null;

            try
            {
                // The call follows the same pattern as the methods above: first table or null,
                // with the connection closed in finally.
                ds = dba.GetDataSetRows("sp_GetTrainingEventUsersOutsideOUassignment", sqlParams);

                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                dba.CloseConnection();
            }
            return null;
        }

        public static DataTable GetTrainingEventStatusHistory(Guid mandator_id, bool multiMandator,
                                                        int user_id, Guid training_id,
                                                        string searchText,
                                                        string loginFilter, List<int> bookingStatusCodes,
                                                        DateTime? statusDateFilter, string reasonFilter,
                                                        string orderBy, int sortOrder, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase,
                                                         CreditpointsFilterValues creditpointsFilter)
        {
            // DbAccess is created before the parameter list is built; it is still closed in the
            // finally block below.
            DbAccess dba = new DbAccess();

            // sortOrder is again normalised: only 2 is kept, and every other value becomes 1.
            List<SqlParameter> sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@multiMandator",multiMandator ? 1 : 0),
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@training_id", training_id),
                new SqlParameter("@searchText", searchText),
                DbUtil.Param("@bookingStatusCodes", bookingStatusCodes),
                new SqlParameter("@cursorPos", cursorPos),                                
                new SqlParameter("@sortOrder", sortOrder == 2 ? 2 : 1),
                new SqlParameter("@creditpointsFilter", (int)creditpointsFilter),                
            };

            // Login and reason filters are sent only when they are non-empty; a null or "" value
            // means no filter.
            if (!string.IsNullOrEmpty(loginFilter))
            {
                sqlParams.Add(new SqlParameter("@loginFilter", loginFilter));
            }

            // The date filter is sent only when it has a value, so a null statusDateFilter adds no
            // parameter.
            if (statusDateFilter.HasValue)
            {
                sqlParams.Add(new SqlParameter("@statusDateFilter", statusDateFilter));
            }

            if (!string.IsNullOrEmpty(reasonFilter))
            {
                sqlParams.Add(new SqlParameter("@reasonFilter", reasonFilter));
            }

            // As in GetTrainingEventUserList, -1 is sent like any other page size; only null
            // leaves it out.
            if (maxRecords.HasValue)
            {
                sqlParams.Add(new SqlParameter("@maxRecords", maxRecords.Value));
            }

            if (!string.IsNullOrEmpty(orderBy))
            {
                // The sort column name is lowercased, for example "StatusDate" becomes
                // "statusdate".
                sqlParams.Add(new SqlParameter("@orderBy", orderBy.ToLower()));
            }
                                    
            DataSet ds = null;

            try
            {
                ds = dba.GetDataSetRows("sp_GetTrainingEventStatusHistory", sqlParams);

                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The total comes from TotalCount in the first row. With an empty result
                        // the caller's maxRecordsInDatabase is left unchanged.
                        maxRecordsInDatabase = CommonHelper.GetInt(ds.Tables[0].Rows[0]["TotalCount"], 0);
                    }

                    return ds.Tables[0];
                }
            }            
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                dba.CloseConnection();
            }
            return null;
        }
                
        /// <summary>
        /// Retrieves users in trainings within the given date range
        /// </summary>
        /// <param name="startDate">Start filter</param>
        /// <param name="endDate">End filter</param>
        /// <returns></returns>
        public static DataTable GetUsersInTrainingsRange(DateTime startDate, DateTime endDate)
        {
            // Both bounds are always sent as given; the code makes no check that startDate comes
            // before endDate.
            List<SqlParameter> sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@startDate", startDate),
                new SqlParameter("@endDate", endDate),
            };

            try
            {
                // Here the DbAccess is released by the using block instead of an explicit
                // CloseConnection call.
                using (var dba = new DbAccess())
                {
                    DataSet ds = dba.GetDataSetRows("sp_GetUsersInTrainingsRange", sqlParams);

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // The first table is returned from inside the using block, and disposal of
                        // the DbAccess follows the return.
                        return ds.Tables[0];
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static DataTable GetTrainersInTrainingsRange(DateTime startDate, DateTime endDate, Guid? trainer_id = null)
        {
            // The date range is always sent; the trainer filter is added only when one is given.
            List<SqlParameter> sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@startDate", startDate),
                new SqlParameter("@endDate", endDate),
            };

            // With the default null, @trainer_id is left out, so the result is not narrowed to one
            // trainer.
            if (trainer_id != null)
            {
                sqlParams.Add(new SqlParameter("@trainer_id", trainer_id));
            }

            try
            {
                using (var dba = new DbAccess())
                {
                    // The same first-table-or-null rule as the other DataTable methods applies
                    // here.
                    DataSet ds = dba.GetDataSetRows("sp_GetTrainersInTrainingsRange", sqlParams);

                    if (ds != null && ds.Tables.Count > 0)
                    {
                        return ds.Tables[0];
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Runs sp_GetUsersForTrainingForValidation through Dapper, which maps each row by column
        /// name to TrainingActionUserStatus. GetTrainingMailRecipientData calls the same procedure
        /// for a single user.
        /// </summary>
        public static Result<List<TrainingActionUserStatus>> GetUsersForTrainingForValidation(Guid training_id, List<int> userIds, bool multimandator)
        {
            const string spName = "sp_GetUsersForTrainingForValidation";
            using (var connection = Database.CreateConnection())
            {
                // The connection is opened outside the try, so a failure while opening it
                // propagates rather than becoming a failed Result.
                connection.Open();

                try
                {
                    // Dapper maps the anonymous object's property names to procedure parameters,
                    // here @training_id, @userIds and @multimandator. userIds is sent as a
                    // one-column table of the type dbo.typeIntList, with the column named "value".
                    var result = connection.Query<TrainingActionUserStatus>(
                        spName,
                        new
                        {
                            training_id,
                            userIds = DbUtil.ConvertToDataTable(userIds, "value").AsTableValuedParameter("dbo.typeIntList"),
                            multimandator = multimandator ? 1 : 0,
                        },
                        commandTimeout: Database.CommandTimeout,
                        commandType: CommandType.StoredProcedure);
                    // ToList materialises all rows while the connection is still open; an empty
                    // result gives an empty list in a successful Result.
                    return Result.Ok(result.ToList());
                }
                catch (SqlException ex)
                {
                    // Only SqlException is turned into a failure. The message names the procedure,
                    // and the exception itself goes to the log, not into the Result.
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<List<TrainingActionUserStatus>>(message);
                }
            }
        }

        public static Result<Dictionary<int, DateTime?>> GetUsersTrainingStatusDate(Guid trainingId, List<int> userIds)
        {
            // Returns one date per user for the given training, keyed by user id.
            const string spName = "sp_GetUserTrainingStatusDate";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // The untyped Query overload returns dynamic rows, so the columns are read by
                    // name below.
                    var result = connection.Query(
                       spName,
                       new
                       {
                           trainingId,
                           userIds = DbUtil.ConvertToDataTable(userIds, "value").AsTableValuedParameter("dbo.typeIntList"),
                       },
                       commandTimeout: Database.CommandTimeout,
                       commandType: CommandType.StoredProcedure);

                    // Each row's userId becomes a key and its actionTime the value, with a
                    // database null giving a null date. For example, rows for users 7 and 9, where
                    // 9 has no time, give two keys and a null for 9. A user id that appears twice
                    // makes ToDictionary throw ArgumentException, which the SqlException handler
                    // does not catch.
                    return Result.Ok(result.ToDictionary(pair => (int)pair.userId, pair => (DateTime?)pair.actionTime));
                }
                catch (SqlException ex)
                {
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<Dictionary<int, DateTime?>>(message);
                }

            }
        }

        public static Result<List<TrainingUsersOnWaitList>> GetUsersOnWaitlist(Guid training_id, Guid? fromOUsubTree = null)
        {
            // Reads the waiting list of one training, optionally limited by fromOUsubTree.
            const string spName = "sp_GetUsersOnWaitlist";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // When fromOUsubTree is left at its default null, Dapper sends the parameter
                    // as a database null rather than omitting it.
                    var result = connection.Query<TrainingUsersOnWaitList>(
                       spName,
                       new
                       {
                           training_id,
                           fromOUsubTree
                       },
                       commandTimeout: Database.CommandTimeout,
                       commandType: CommandType.StoredProcedure);

                    // Rows are mapped to TrainingUsersOnWaitList by column name and returned as a
                    // list.
                    return Result.Ok(result.ToList());
                }
                catch (SqlException ex)
                {
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<List<TrainingUsersOnWaitList>>(message);
                }
            }
        }

        public static Result<List<UserTrainingStatus>> GetUserTrainingStatusesInTheFuture(int userId)
        {
            // Only the user id is sent; whatever limits the returned statuses is up to the
            // procedure.
            const string spName = "sp_GetUserTrainingStatuses";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // Each row is mapped to UserTrainingStatus by column name.
                    var result = connection.Query<UserTrainingStatus>(
                       spName,
                       new
                       {
                           userId
                       },
                       commandTimeout: Database.CommandTimeout,
                       commandType: CommandType.StoredProcedure);

                    return Result.Ok(result.ToList());
                }
                catch (SqlException ex)
                {
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<List<UserTrainingStatus>>(message);
                }
            }
        }

        public static Result<List<UserTrainingStatus>> GetUsersTrainingWaitList(List<int> userIds)
        {
            const string spName = "sp_GetUserTrainingWaitList";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // The property name usersIds sets the procedure parameter name to @usersIds,
                    // so renaming it changes what Dapper sends.
                    var result = connection.Query<UserTrainingStatus>(
                       spName,
                       new
                       {
                           usersIds = DbUtil.ConvertToDataTable(userIds, "value").AsTableValuedParameter("typeIntList")
                       },
                       commandTimeout: Database.CommandTimeout,
                       commandType: CommandType.StoredProcedure);

                    return Result.Ok(result.ToList());
                }
                catch (SqlException ex)
                {
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<List<UserTrainingStatus>>(message);
                }
            }
        }

        /// <summary>
        /// Loads the Mandator for context.MandatorId and forwards it with the context's ItemId as
        /// the training id and its UserId.
        /// </summary>
        public static Result<MailRecipient> GetTrainingMailRecipientData(TrainingItemBookingContext context)
        {
            return GetTrainingMailRecipientData(BOMandator.GetMandator(context.MandatorId), context.ItemId, context.UserId);
        }

        /// <summary>
        /// Calls the validation procedure for one user and maps the first row to MailRecipient.
        /// From the mandator, only its TrainingsMultiMandator flag is used.
        /// </summary>
        public static Result<MailRecipient> GetTrainingMailRecipientData(Mandator mandator, Guid trainingId, int userId)
        {
            const string spName = "sp_GetUsersForTrainingForValidation";
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // QueryFirstOrDefault returns null when no row comes back and ignores any
                    // extra rows, so a successful Result can carry null.
                    var result = connection.QueryFirstOrDefault<MailRecipient>(
                        spName,
                        new
                        {
                            training_id = trainingId,
                            userIds = DbUtil.ConvertToDataTable(new List<int> { userId }, "value").AsTableValuedParameter("dbo.typeIntList"),
                            multimandator = mandator.TrainingsMultiMandator ? 1 : 0,
                        },
                        commandTimeout: Database.CommandTimeout,
                        commandType: CommandType.StoredProcedure);

                    // Callers should check the value as well as success, because an unknown user
                    // or training yields Ok with null.
                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    string message = $"SQL Exception occurred when executing '{spName}'";
                    log.Error(message, ex);
                    return Result.Fail<MailRecipient>(message);
                }
            }
        }
    }
}
