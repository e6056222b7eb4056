/*
 * Reads and writes training data through stored procedures, with every public static method
 * following the same pattern. Each one builds a list of named SqlParameters, opens a DbAccess,
 * runs one procedure, and then releases the connection, either with CloseConnection in a finally
 * block or with a using block. Results come back as DataTables or scalar strings. The session-code
 * methods log and swallow their exceptions, while the other methods let exceptions reach the
 * caller. CreateTraining runs the insert first, then saves the training's item and records a "new
 * training" action using the returned id.
 */
namespace Veldabex.BizObjects
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using log4net;
    using Veldabex.BizObjects.Exceptions;
    using Veldabex.Core.DTO;
    using Veldabex.DataAccess;

    public partial class BOTraining
    {
        /// <summary>
        /// Returns one page of users for a training-title statistics view and reports the total
        /// number of matching rows through the ref argument. Optional filters (date range, page
        /// size) are only sent when present, so the procedure receives just the parameters the
        /// caller actually supplied.
        /// </summary>
        public static DataTable GetUsersForTrainingStatistics(int current_user_id, Guid mandator_id, Guid trainingTitle_id, Boolean includePull, List<Guid> orgUnitIds, bool includeOnlyOULeafManagers, List<int> targetGroupIds, DateTime? dateRangeStart, DateTime? dateRangeEnd, string userName, BOUser.SortSpec sortOrder, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            // The user name is split into a pair of patterns, which are passed separately as
            // @pattern1 and @pattern2.
            var namePattern = DbUtil.SplitSeachPattern(userName, true);

            // This output parameter is kept in its own variable because its value can only be read
            // back after the procedure has run.
            SqlParameter param_recordsInDatabase = new SqlParameter("@recordsInDatabase", SqlDbType.Int)
            {
                Direction = ParameterDirection.Output,                
            };

            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>()
            {
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = current_user_id },
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@trainingTitle_id", trainingTitle_id),
                new SqlParameter("@includePull", Convert.ToInt32(includePull ? 1 : 0)),
                DbUtil.Param("@orgUnitIds", orgUnitIds),
                DbUtil.Param("@targetGroupIds", targetGroupIds),
                new SqlParameter("@sortOrder", (int)sortOrder),
                new SqlParameter("@cursorPos", cursorPos),
                new SqlParameter("@pattern1", SqlDbType.NVarChar) { Value = namePattern.Item1 },
                new SqlParameter("@pattern2", SqlDbType.NVarChar) { Value = namePattern.Item2 },
                param_recordsInDatabase
            };

            if (dateRangeStart != null)
            {
                sqlParameterList.Add(new SqlParameter("@dateRangeStart", dateRangeStart.Value));
            }

            if (dateRangeEnd != null)
            {
                sqlParameterList.Add(new SqlParameter("@dateRangeEnd", dateRangeEnd.Value));
            }
            
            // A null or -1 page size means "all rows", so @recordsPerPage is left out entirely.
            // For example, maxRecords = 25 sends the parameter, while maxRecords = -1 sends
            // nothing.
            if (maxRecords != null && maxRecords != -1)
            {
                sqlParameterList.Add(new SqlParameter("@recordsPerPage", maxRecords));
            }

            sqlParameterList.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            var dbAccess = new DbAccess();
            // The DataSet is declared outside the try block so that the finally block can dispose
            // it on both the return path and the exception path.
            DataSet datasetUsers = null;
            try
            {
                datasetUsers = dbAccess.GetDataSetRows("sp_GetUsersForTrainingStatistics", sqlParameterList);
                // The total row count is copied to the ref argument before the table check, so it
                // is set even when the procedure returns no tables.
                maxRecordsInDatabase = Convert.ToInt32(param_recordsInDatabase.Value);
                if (datasetUsers != null && datasetUsers.Tables.Count > 0)
                    return datasetUsers.Tables[0];
            }
            finally
            {
                if (datasetUsers != null)
                    datasetUsers.Dispose();

                dbAccess.CloseConnection();
            }
            // This is reached only when the procedure produced no DataSet or no tables; callers
            // must handle a null result.
            return null;
        }

        /// <summary>
        /// Returns the rows from sp_GetUsersForTrainingActive for one training, optionally narrowed
        /// to a mandator.
        /// </summary>
        public static DataTable GetUsersForTrainingActive(Guid? mandator_id, Guid training_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            // The mandator filter is sent only when a value is given; a null mandator leaves
            // @mandator_id out of the call.
            if (mandator_id.HasValue)
            {
                sqlParameterList.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }
            
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            
            try
            {
                // Indexing Tables[0] directly assumes the procedure returns at least one result
                // set. The finally block still closes the connection if that indexing throws.
                return dbAccess.GetDataSetRows("sp_GetUsersForTrainingActive", sqlParameterList).Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the education offers of a training in a given language, and raises a
        /// DatabaseException when the procedure reports a failure code.
        /// </summary>
        public static DataTable GetTrainingEduOffers(Guid training_id, int languageID)
        {
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            sqlParameterList.Add(new SqlParameter("@language_id", languageID));
            DbAccess dbAccess = new DbAccess();
            DataSet dataSet = null;
            try
            {
                // This overload returns a status code and hands back the DataSet through the out
                // argument. Zero is treated as success, and any other value is turned into a
                // DatabaseException that carries the procedure name and the code.
                int result = dbAccess.GetDataSetRows(out dataSet, "sp_GetTrainingEduOffers", sqlParameterList);
                if (result != 0)
                    throw new DatabaseException("sp_GetTrainingEduOffers", result);
                return dataSet.Tables[0];
            }
            finally
            {
                if (dataSet != null)
                    dataSet.Dispose();
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns a user's note for a training, or an empty string when the procedure yields
        /// nothing.
        /// </summary>
        public static string GetTrainingEventUserNote(int user_id, Guid training_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            sqlParameterList.Add(new SqlParameter("@user_id", user_id));
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            try
            {
                var noteObj = dbAccess.ExecuteScalar("sp_GetTrainingEventUserNote", sqlParameterList);
                // A null result from ExecuteScalar gives an empty string. A DBNull result also
                // becomes empty, because DBNull.ToString returns String.Empty.
                return noteObj != null ? noteObj.ToString() : string.Empty;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the session code of a user for a training. Unlike the note lookup, any exception
        /// is logged and an empty string is returned, so callers cannot tell a failure apart from a
        /// user who has no code.
        /// </summary>
        public static string GetTrainingEventUserSessionCode(int user_id, Guid training_id)
        {
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            sqlParameterList.Add(new SqlParameter("@user_id", user_id));
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            try
            {
                // DbAccess is disposed by the using block here instead of through CloseConnection
                // in a finally block.
                using (var dbAccess = new DbAccess())
                {
                    var sessionCodeObj = dbAccess.ExecuteScalar("sp_GetTrainingEventUserSessionCode", sqlParameterList);
                    return sessionCodeObj != null ? sessionCodeObj.ToString() : string.Empty;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in sp_GetTrainingEventUserSessionCode: " + ex);
            }
            // Reached only after an exception has been logged.
            return string.Empty;
        }

        /// <summary>
        /// Removes the session codes of several users for one training in a single procedure call.
        /// Errors are logged, not thrown, so the caller gets no sign that the call failed.
        /// </summary>
        public static void RemoveTrainingEventUserSessionCodes(List<int> user_ids, Guid training_id)
        {
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            // The whole list of user ids travels as one parameter built by DbUtil.Param, the same
            // helper used for the id lists in the statistics query.
            sqlParameterList.Add(DbUtil.Param("@user_ids", user_ids));
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            try
            {
                using (var dbAccess = new DbAccess())
                {
                    dbAccess.Execute("sp_RemoveTrainingEventUserSessionCodes", sqlParameterList);
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in sp_RemoveTrainingEventUserSessionCodes: " + ex);
            }
        }

        /// <summary>
        /// Stores a new note for a user's training entry. Database errors propagate to the caller,
        /// and the connection is still closed.
        /// </summary>
        public static void UpdateTrainingEventUserNote(int user_id, Guid training_id, string newNote)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> sqlParameterList = new List<System.Data.SqlClient.SqlParameter>();
            sqlParameterList.Add(new SqlParameter("@user_id", user_id));
            sqlParameterList.Add(new SqlParameter("@training_id", training_id));
            sqlParameterList.Add(new SqlParameter("@newNote", newNote));
            try
            {
                // This write runs through GetDataSetRows, and whatever it returns is ignored.
                dbAccess.GetDataSetRows("sp_UpdateTrainingEventUserNote", sqlParameterList);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Inserts a training through sp_CreateTraining and returns the new training_id, or
        /// Guid.Empty when the procedure returns no row. On success it also saves the supplied item
        /// under that id and records an ActNewTraining action.
        /// </summary>
        public static Guid CreateTraining(string mandator_id, Item item, string location, string courseUnits, string directory, string file, DateTime? startDate, DateTime? endDate, DateTime? latestBookingDate, DateTime? latestCancellation, DateTime? visibleUntil, string notificationMailAddresses, bool expectationMandatory, bool showInAppointments, Guid? trainingTitleId, int? createdBy_user_id, int? maxWaitList, int? autoReleaseWeeks, int? isPublished, int? isHiddenFromLearners, int? isArchived, int? isCancelled, bool isClosed, bool isMicroTraining, Guid? organizer, int? currentUserId, bool? inheritCreditPoints, bool isVirtual, int? bufferBefore, int? bufferAfter, int? roomSize, string sessionCode, int? activity_id, int? group_id, Guid? trainingLocation_id, int? autoInvitationWeeks, int? emailReminderHours, string hintsForParticipants, string organizationalInfo, string participants, Guid? mainFocus_id, bool hasOvernightInformation = false, int? minParticipants = null, string externalLink = null, string externalLinkLabel = null, bool isWaitingListAutomaticallyAdvanced = false, bool isMSTeams = false, bool isHybrid = false, int? durationMinutes = null)
        {
            // Nullable and reference arguments use a conditional pattern: when a value is present,
            // the parameter is built from it; otherwise it is created with only a name and SQL
            // type and no Value. Either way, every listed parameter name is always in the list.
            var sqlParameterList = new List<SqlParameter>
                    {
                        new SqlParameter("@mandator_id", mandator_id),
                        new SqlParameter("@directory", directory),
                        new SqlParameter("@file", file),
                        minParticipants.HasValue ? new SqlParameter("@minParticipants", minParticipants) : new SqlParameter("@minParticipants", SqlDbType.Int),
                        startDate != null ? new SqlParameter("@startDate", startDate) : new SqlParameter("@startDate", SqlDbType.DateTime),
                        endDate != null ? new SqlParameter("@endDate", endDate) : new SqlParameter("@endDate", SqlDbType.DateTime),
                        latestBookingDate != null ? new SqlParameter("@latestBookingDate", latestBookingDate) : new SqlParameter("@latestBookingDate", SqlDbType.DateTime),
                        latestCancellation != null ? new SqlParameter("@latestCancellation", latestCancellation) : new SqlParameter("@latestCancellation", SqlDbType.DateTime),
                        visibleUntil != null ? new SqlParameter("@visibleUntil", visibleUntil) : new SqlParameter("@visibleUntil", SqlDbType.DateTime),
                        notificationMailAddresses != null ? new SqlParameter("@notificationMailAddresses", notificationMailAddresses) : new SqlParameter("@notificationMailAddresses", SqlDbType.NVarChar),
                        new SqlParameter("@expectationMandatory", expectationMandatory ? 1 : 0),
                        new SqlParameter("@ShowInAppointments", showInAppointments ? 1 : 0 ),
                        location != null ? new SqlParameter("@location", location) : new SqlParameter("@location", SqlDbType.NVarChar),
                        new SqlParameter("@trainingTitle_id", trainingTitleId),
                        bufferBefore.HasValue ? new SqlParameter("@bufferBefore", bufferBefore) : new SqlParameter("@bufferBefore", SqlDbType.Int),
                        bufferAfter.HasValue ? new SqlParameter("@bufferAfter", bufferAfter) : new SqlParameter("@bufferAfter", SqlDbType.Int),
                        roomSize.HasValue ? new SqlParameter("@roomSize", roomSize) : new SqlParameter("@roomSize", SqlDbType.Int),
                        sessionCode != null ? new SqlParameter("@virtualSessionCode", sessionCode) : new SqlParameter("@virtualSessionCode", SqlDbType.VarChar),
                        activity_id.HasValue ? new SqlParameter("@activity_id",activity_id.Value) : new SqlParameter("@activity_id", SqlDbType.Int),
                        group_id.HasValue ? new SqlParameter("@group_id",group_id) : new SqlParameter("@group_id", SqlDbType.Int),
                        trainingLocation_id.HasValue ? new SqlParameter("@trainingLocation_id", trainingLocation_id) : new SqlParameter("@trainingLocation_id", SqlDbType.UniqueIdentifier),
                        new SqlParameter("@isVirtual", Convert.ToInt32(isVirtual)),
                        maxWaitList.HasValue ? new SqlParameter("@maxWaitList", maxWaitList) : new SqlParameter("@maxWaitList", SqlDbType.Int),
                        autoReleaseWeeks.HasValue ? new SqlParameter("@autoReleaseWeeks", autoReleaseWeeks) : new SqlParameter("@autoReleaseWeeks", SqlDbType.Int),
                        isPublished.HasValue ? new SqlParameter("@isPublished", isPublished) : new SqlParameter("@isPublished", SqlDbType.Int),
                        isHiddenFromLearners.HasValue ? new SqlParameter("@isHiddenFromLearners", isHiddenFromLearners) : new SqlParameter("@isHiddenFromLearners", SqlDbType.Int),
                        isArchived.HasValue ? new SqlParameter("@isArchived", isArchived) : new SqlParameter("@isArchived", SqlDbType.Int),
                        isCancelled.HasValue ? new SqlParameter("@isCancelled", isCancelled) : new SqlParameter("@isCancelled", SqlDbType.Int),
                        new SqlParameter("@isClosed", isClosed ? 1 : 0),
                        new SqlParameter("@isMicroTraining", isMicroTraining ? 1 : 0),
                        new SqlParameter("@organizer", organizer) ,
                        currentUserId.HasValue ? new SqlParameter("@current_user_id", currentUserId) : new SqlParameter("@current_user_id", SqlDbType.Int),
                        courseUnits != null ? new SqlParameter("@courseUnits", courseUnits) : new SqlParameter("@courseUnits", SqlDbType.NVarChar),
                        inheritCreditPoints != null? new SqlParameter("@inheritCreditPoints", inheritCreditPoints.Value ? (byte)1 : (byte)0) : new SqlParameter("@inheritCreditPoints", SqlDbType.TinyInt), 
                        autoInvitationWeeks.HasValue ? new SqlParameter("@autoInvitationWeeks", autoInvitationWeeks) : new SqlParameter("@autoInvitationWeeks", SqlDbType.Int),
                        emailReminderHours.HasValue ? new SqlParameter("@emailReminderHours", emailReminderHours) : new SqlParameter("@emailReminderHours", SqlDbType.Int),
                        hintsForParticipants != null ? new SqlParameter("@hintsForParticipants", hintsForParticipants) : new SqlParameter("@hintsForParticipants", SqlDbType.VarChar),
                        organizationalInfo != null ? new SqlParameter("@organizationalInfo", organizationalInfo) : new SqlParameter("@organizationalInfo", SqlDbType.VarChar),
                        participants != null ? new SqlParameter("@participants", participants) : new SqlParameter("@participants", SqlDbType.VarChar),
                        externalLink != null ? new SqlParameter("@externalLink", externalLink) : new SqlParameter("@externalLink", SqlDbType.VarChar),
                        externalLinkLabel != null ? new SqlParameter("@externalLinkLabel", externalLinkLabel) : new SqlParameter("@externalLinkLabel", SqlDbType.VarChar),
                        new SqlParameter("@hasOvernightInformation", hasOvernightInformation),
                        new SqlParameter("@isWaitingListAutomaticallyAdvanced", SqlDbType.Bit) { Value = isWaitingListAutomaticallyAdvanced},
                        new SqlParameter("@isMSTeams",Convert.ToInt32(isMSTeams)),
                        new SqlParameter("@isHybrid",isHybrid),
                        new SqlParameter("@durationMinutes",durationMinutes)
                    };
            // @mainFocus_id is the only parameter added conditionally. When no value is given it
            // is absent from the list rather than sent empty.
            if (mainFocus_id.HasValue)
            {
              sqlParameterList.Add(new SqlParameter("@mainFocus_id", mainFocus_id));
            }
            
            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dataSet;
                int result = dbAccess.GetDataSetRows(out dataSet, "sp_CreateTraining", sqlParameterList);
                // A non-zero status from the procedure aborts the method before any item is saved
                // or any action is logged.
                if (result != 0)
                    throw new DatabaseException("sp_CreateTraining", result);
                // Follow-up work runs only when the procedure returned at least one row. If it
                // returned none, the method falls through to Guid.Empty.
                if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    Guid training_id = WELRODOR.Utils.CommonHelper.GetGuid(dataSet.Tables[0].Rows[0]["training_id"]);
                    // The item is marked available (1) only when the training is not cancelled,
                    // not hidden, and published equals 1, with each null treated as 0. For
                    // example, published 1, hidden null and cancelled 0 gives 1, while published
                    // null gives 0 whatever the other values are.
                    item.IsAvailableForLearners = (isCancelled ?? 0) == 0 && (isHiddenFromLearners ?? 0) == 0 && (isPublished ?? 0) == 1 ? (byte)1 : (byte)0;
                    // This runs after the procedure has already created the training, so an
                    // exception here reaches the caller with the training row already inserted.
                    // new Guid throws FormatException when mandator_id is not a GUID string.
                    BOItems.SaveItem(currentUserId, new Guid(mandator_id), training_id, item, null, null);
                    // The action is recorded against createdBy_user_id, with 0 passed as the
                    // fallback, whereas the item is saved with currentUserId.
                    AppUser.LogAction(WELRODOR.Utils.CommonHelper.GetGuid(mandator_id), WELRODOR.Utils.CommonHelper.GetInt(createdBy_user_id, 0), EnumAction.ActNewTraining, string.Format("Training '{0}' created.", item.Title), 0,  training_id);
                    return training_id;
                }

            }
            finally
            {
                // The connection is closed on every path, including when DatabaseException or an
                // item-save error is thrown.
                dbAccess.CloseConnection();
            }
            return Guid.Empty;
        }
        
    }
}
