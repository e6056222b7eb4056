/*
 * Wraps the stored procedures and SQL functions behind trainings and their seats: editing a
 * training and its status, reading statistics and learner expectations, linking mandators to
 * training titles, setting needed, assigned and released seat counts, and looking up booked users.
 * Each method builds its own parameters, opens its own connection and returns a DataRow,
 * DataTable, scalar or list, so the methods share no state and can be called in any order. Most
 * use DbAccess with SqlParameter lists and close it in a finally block or a using block; others
 * use Dapper over Database.CreateConnection with anonymous-object parameters.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using System.Runtime.InteropServices;

using WELRODOR.Utils;

using Veldabex.Core.DTO;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;
using Dapper;
using System.Linq;


namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        #region Training Application

        /// <summary>
        /// Saves the item record, then runs sp_ChangeTraining with the training-specific fields,
        /// then logs the edit. Returns the procedure's result, which is always 0 when the method
        /// returns normally, because any other result throws.
        /// </summary>
        public static int ChangeTraining(
            Item item,
            string location,
            string courseUnits,
            string directory,
            string file,
            DateTime? startDate,
            DateTime? endDate,
            DateTime? latestBookingDate,
            DateTime? latestCancellation,
            DateTime? visibleUntil,
            string notificationMailAddresses,
            bool expectationMandatory,
            bool showInAppointments,
            Guid? trainingTitleId,
            int? maxWaitList,
            int? autoReleaseWeeks,
            int? isPublished,
            int? isHiddenFromLearners,
            int? isArchived,
            int? isCancelled,
            bool isClosed,
            Guid mandator_id,
            Guid? organizer,
            int? currentUserId,
            bool? inheritCreditPoints,
            int? bufferBefore,
            int? bufferAfter,
            int? roomSize,
            string sessionCode,
            int? activity_id,
            int? group_id,
            Guid? trainingLocation_id,
            int? versionToUpdate,
            int? autoInvitationWeeks,
            int? emailReminderHours,
            string hintsForParticipants,
            string organizationalInfo,
            string participants,
            Guid? mainFocus_id,
            bool? hasOvernightInformation,
            int? minParticipants = null,
            string externalLink = null,
            string externalLinkLabel = null,
            bool isWaitingListAutomaticallyAdvanced = false,
            int? durationMinutes = null
            )
        {
            // Nullable inputs that have no value become typed parameters with no Value set. Those
            // with a value carry it. @maxParticipants is taken from item.MaximumParticipants
            // rather than from a separate argument. The bool flags are sent as 1/0 ints,
            // inheritCreditPoints as a tinyint and isWaitingListAutomaticallyAdvanced as a bit.
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", item.Id),
                new SqlParameter("@directory", directory),
                new SqlParameter("@file", file),
                minParticipants.HasValue ? new SqlParameter("@minParticipants", minParticipants.Value) : new SqlParameter("@minParticipants", SqlDbType.Int),
                item.MaximumParticipants.HasValue ? new SqlParameter("@maxParticipants", item.MaximumParticipants.Value) : new SqlParameter("@maxParticipants", SqlDbType.Int),
                startDate.HasValue ? new SqlParameter("@startDate", startDate) : new SqlParameter("@startDate", SqlDbType.DateTime),
                endDate.HasValue ? new SqlParameter("@endDate", endDate) : new SqlParameter("@endDate", SqlDbType.DateTime),
                latestBookingDate.HasValue ? new SqlParameter("@latestBookingDate", latestBookingDate) : new SqlParameter("@latestBookingDate", SqlDbType.DateTime),
                latestCancellation.HasValue ? new SqlParameter("@latestCancellation", latestCancellation) : new SqlParameter("@latestCancellation", SqlDbType.DateTime),
                visibleUntil.HasValue ? new SqlParameter("@visibleUntil", visibleUntil) : new SqlParameter("@visibleUntil", SqlDbType.DateTime),
                notificationMailAddresses != null ? new SqlParameter("@notificationMailAddresses", notificationMailAddresses) : new SqlParameter("@notificationMailAddresses", SqlDbType.NVarChar),
                new SqlParameter("@expectationMandatory", expectationMandatory ? 1 : 0),
                new SqlParameter("@ShowInAppointments", showInAppointments ? 1 : 0),
                location != null ? new SqlParameter("@location", location) : new SqlParameter("@location", SqlDbType.NVarChar),
                new SqlParameter("@trainingTitle_id", trainingTitleId),
                bufferBefore.HasValue ? new SqlParameter("@bufferBefore", bufferBefore) : new SqlParameter("@bufferBefore", SqlDbType.Int),
                bufferAfter.HasValue ? new SqlParameter("@bufferAfter", bufferAfter) : new SqlParameter("@bufferAfter", SqlDbType.Int),
                roomSize.HasValue ? new SqlParameter("@roomSize", roomSize) : new SqlParameter("@roomSize", SqlDbType.Int),
                sessionCode != null ? new SqlParameter("@virtualSessionCode", sessionCode) : new SqlParameter("@virtualSessionCode", SqlDbType.VarChar),
                activity_id.HasValue ? new SqlParameter("@activity_id", activity_id) : new SqlParameter("@activity_id", SqlDbType.Int),
                group_id.HasValue ? new SqlParameter("@group_id", group_id) : new SqlParameter("@group_id", SqlDbType.Int),
                trainingLocation_id.HasValue ? new SqlParameter("@trainingLocation_id", trainingLocation_id) : new SqlParameter("@trainingLocation_id", SqlDbType.UniqueIdentifier),
                maxWaitList.HasValue ? new SqlParameter("@maxWaitList", maxWaitList) : new SqlParameter("@maxWaitList", SqlDbType.Int),
                autoReleaseWeeks.HasValue ? new SqlParameter("@autoReleaseWeeks", autoReleaseWeeks) : new SqlParameter("@autoReleaseWeeks", SqlDbType.Int),
                isPublished.HasValue ? new SqlParameter("@isPublished", isPublished) : new SqlParameter("@isPublished", SqlDbType.Int),
                isHiddenFromLearners.HasValue ? new SqlParameter("@isHiddenFromLearners", isHiddenFromLearners) : new SqlParameter("@isHiddenFromLearners", SqlDbType.Int),
                isArchived.HasValue ? new SqlParameter("@isArchived", isArchived) : new SqlParameter("@isArchived", SqlDbType.Int),
                isCancelled.HasValue ? new SqlParameter("@isCancelled", isCancelled) : new SqlParameter("@isCancelled", SqlDbType.Int),
                new SqlParameter("@isClosed", isClosed ? 1 : 0),
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@organizer", organizer),
                currentUserId.HasValue ? new SqlParameter("@current_user_id", currentUserId) : new SqlParameter("@current_user_id", SqlDbType.Int),
                courseUnits != null ? new SqlParameter("@courseUnits", courseUnits) : new SqlParameter("@courseUnits", SqlDbType.NVarChar),
                inheritCreditPoints.HasValue ? new SqlParameter("@inheritCreditPoints", inheritCreditPoints.Value ? (byte)1 : (byte)0) : new SqlParameter("@inheritCreditPoints", SqlDbType.TinyInt),
                autoInvitationWeeks.HasValue ? new SqlParameter("@autoInvitationWeeks", autoInvitationWeeks) : new SqlParameter("@autoInvitationWeeks", SqlDbType.Int),
                emailReminderHours.HasValue ? new SqlParameter("@emailReminderHours", emailReminderHours) : new SqlParameter("@emailReminderHours", SqlDbType.Int),
                hintsForParticipants != null ? new SqlParameter("@hintsForParticipants", hintsForParticipants) : new SqlParameter("@hintsForParticipants", SqlDbType.VarChar),
                organizationalInfo != null ? new SqlParameter("@organizationalInfo", organizationalInfo) : new SqlParameter("@organizationalInfo", SqlDbType.VarChar),
                participants != null ? new SqlParameter("@participants", participants) : new SqlParameter("@participants", SqlDbType.VarChar),
                externalLink != null ? new SqlParameter("@externalLink", externalLink) : new SqlParameter("@externalLink", SqlDbType.VarChar),
                externalLinkLabel != null ? new SqlParameter("@externalLinkLabel", externalLinkLabel) : new SqlParameter("@externalLinkLabel", SqlDbType.VarChar),
                new SqlParameter("@hasOvernightInformation", hasOvernightInformation),
                new SqlParameter("@isWaitingListAutomaticallyAdvanced", SqlDbType.Bit)
                {
                    Value = isWaitingListAutomaticallyAdvanced
                },
                new SqlParameter("@durationMinutes", durationMinutes)
            };

            // @mainFocus_id is added only when a focus is given, so with null the procedure
            // receives no such parameter at all.
            if (mainFocus_id != null)
            {
                parameters.Add(new SqlParameter("@mainFocus_id", mainFocus_id));
            }

            // The connection is opened here and closed in the finally block below, whether the
            // save, the procedure or the logging throws.
            DbAccess db = new DbAccess();

            int result;

            try
            {
                // The availability flag is 0 if the training is cancelled, or hidden, or not
                // published with exactly 1; otherwise it is 1. Example: isPublished=1,
                // isHiddenFromLearners=0, isCancelled=null gives 1, while isPublished=2 or null
                // gives 0. It is set before SaveItem so the saved item carries it.
                item.IsAvailableForLearners = (byte)((isCancelled != null && isCancelled.Value != 0) ||
                    (isHiddenFromLearners != null && isHiddenFromLearners.Value != 0) ||
                    (isPublished == null || isPublished.Value != 1) ? 0 : 1);

                // The item is saved first, with versionToUpdate passed along. If this throws,
                // sp_ChangeTraining never runs and nothing is logged.
                BOItems.SaveItem(currentUserId, mandator_id, item.Id, item, versionToUpdate, null);

                // The procedure's return value is its status code: 0 means success.
                result = db.Execute("sp_ChangeTraining", parameters);


                if (result != 0)
                {
                    // A non-zero status becomes a DatabaseException naming the procedure. The item
                    // saved above is not undone here.
                    throw new DatabaseException("sp_ChangeTraining", result);
                }

                // Logging happens only after both writes succeeded. CommonHelper converts the ids,
                // with currentUserId falling back to 0 when null.
                AppUser.LogAction(
                    CommonHelper.GetGuid(mandator_id),
                    CommonHelper.GetInt(currentUserId, 0),
                    EnumAction.ActEditTraining,
                    String.Format("Training '{0}' changed.", item.Title), 0,
                    item.Id);

            }
            finally
            {
                db.CloseConnection();
            }
            return result;
        }

        /// <summary>
        /// Sets training.isCancelled and/or training.isClosed
        /// </summary>
        /// <param name="training_id"></param>
        /// <param name="current_user_id"></param>
        /// <param name="isCancelled"></param>
        /// <param name="isClosed"></param>
        public static void ChangeTrainingStatus
        (
            Guid training_id,
            int current_user_id,
            bool? isCancelled,
            bool? isClosed
        )
        {
            DbAccess db = new DbAccess();
            // Only the flags that have a value are sent. With both null, the procedure receives
            // just the training and user ids.
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@training_id", training_id));
            parameters.Add(new SqlParameter("@current_user_id", current_user_id));
            if (isCancelled.HasValue)
            {
                parameters.Add(new SqlParameter("@isCancelled", isCancelled.Value ? 1 : 0));
            }
            if (isClosed.HasValue)
            {
                parameters.Add(new SqlParameter("@isClosed", isClosed.Value ? 1 : 0));
            }
            try
            {
                db.Execute("sp_ChangeTrainingStatus", parameters);
            }
            catch (Exception ex)
            {
                // The exception is logged with the procedure name and rethrown with throw;, which
                // keeps the original stack trace for the caller.
                log.Error("Exception in sp_ChangeTrainingStatus: " + ex);
                throw;
            }
            finally
            {
                db.CloseConnection();
            }
            return;
        }

        /// <summary>
        /// Returns training statistics of reservations and seats
        /// </summary>
        /// <param name="training_id">training id</param>
        /// <param name="mandator_id">Optional if mandator id is needed to return values</param>
        /// <returns></returns>
        public static DataRow GetTrainingStats(Guid training_id, Guid? mandator_id)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            // @mandator_id is added only when given, so the procedure can run with or without the
            // mandator filter.
            parameters.Add(new SqlParameter("@training_id", training_id));
            if (mandator_id.HasValue)
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingStats", parameters);

                // Takes the first row of the first table. If the procedure returns no rows, this
                // indexer throws instead of returning null.
                return ds.Tables[0].Rows[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the expectation of the user for the training
        /// </summary>
        /// <param name="training_id">training id</param>
        /// <param name="user_id">user id</param>
        /// <returns>Datatable contains the result. Please cec logs if exception</returns>
        public static DataRow GetTrainingUserExpectations(Guid training_id, int user_id)
        {

            // Unlike GetTrainingStats, failures here are logged and swallowed.
            try
            {
                var result = GetTrainingUsersExpectations(training_id, user_id);

                // With several rows, only the first is returned.
                if (result.Rows.Count > 0)
                    return result.Rows[0];

            }
            catch (Exception ex)
            {
                log.Error(string.Format("Failed to retrieve expectations for traing {0} and user {1}", training_id, user_id), ex);

            }

            // Null means either that there is no expectation row for this user or that the query
            // failed; the log tells the two apart.
            return null;
        }



        /// <summary>
        /// Returns training user expectations
        /// </summary>
        /// <param name="training_id">training id</param>
        /// <returns>Datatable contains the result. Please cec logs if exception</returns>
        public static DataTable GetTrainingUsersExpectations(Guid training_id)
        {
            // Passing null leaves out @user_id, so the table holds the expectations of all users
            // of the training.
            return GetTrainingUsersExpectations(training_id, null);
        }

        private static DataTable GetTrainingUsersExpectations(Guid training_id, int? user_id)
        {

            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@training_id", training_id));

            // @user_id is sent only when a single user is asked for; the public single-user method
            // uses this to filter.
            if (user_id.HasValue)
            {
                parameters.Add(new SqlParameter("@user_id", user_id.Value));
            }


            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingUserExpectations", parameters);

                // Returns the first table of the result set, as is.
                return ds.Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }

        }

        /// <summary>
        ///  Applies one or more mandators to a training title.
        /// </summary>
        /// <param name="mandatorIDs">A list of IDs that represent the mandators, that will be applied to the training title.</param>
        /// <returns></returns>
        public static void ApplyMandatorsToTrainingTitle(Guid trainingTitle_id, List<Guid> mandatorIDs)
        {
            // Each Guid is written in its default hyphenated form, wrapped in braces and single
            // quotes. Example: two ids give "'{id1}', '{id2}'", joined by comma and space, as one
            // string parameter for the procedure.
            List<string> tmp = new List<string>();
            foreach(Guid mandatorID in mandatorIDs)
                tmp.Add("'{" + mandatorID + "}'");
            // An empty list leaves the parameter null rather than an empty string. A null list
            // throws in the foreach above before any database work.
            string mandator_id_list = null;
            if (tmp.Count > 0)
                mandator_id_list = string.Join(", ", tmp.ToArray());
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(new SqlParameter("@mandator_id_list", mandator_id_list));

            try
            {
                // The return value of Execute is ignored here, so a non-zero procedure status does
                // not raise an error.
                db.Execute("sp_ApplyMandatorsToTrainingTitle", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Removes all the mandators from a training title, that match either the mandator ID or the mandator Hash value.
        /// </summary>
        /// <param name="trainingTitle_id">ID of the training title, from which the mandator will be removed.</param>
        /// <param name="mandator_id">ID of the mandator to be removed.</param>
        public static void RemoveMandatorsFromTrainingTitle(Guid trainingTitle_id, Guid mandator_id)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));

            try
            {
                // The summary says matching is by mandator id or hash; only the id is passed from
                // here, so any matching by hash is left to the procedure.
                db.Execute("sp_RemoveMandatorsFromTrainingTitle", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Finds the mandatorForTitle for the given title/mandator combination and sets its needed seats (1 to 6, if tranched)
        /// </summary>
        /// <param name="trainingTitle_id"></param>
        /// <param name="mandator_id"></param>
        /// <param name="notes"></param>
        /// <param name="neededSeats"></param>
        public static void SetTrainingTitleMandatorNeededSeats(Guid trainingTitle_id, Guid mandator_id, string notes, List<int> neededSeats)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@notes", notes));
            // The check runs before any parameter for the seats is built, so more than six
            // tranches never reach the database.
            if (neededSeats.Count > 6)
            {
                throw new ApplicationException(string.Format("sp_SetTrainingTitleMandatorNeededSeats supports a maximum of 6 tranches - called with {0}!!!", neededSeats.Count));
            }
            // Tranches map to numbered parameters starting at 1. Example: [3, 5] sends
            // @neededSeats1=3 and @neededSeats2=5, and @neededSeats3 to @neededSeats6 are not
            // sent. An empty list sends only the title, mandator and notes.
            for (int i = 0; i < neededSeats.Count; i++)
            {
                parameters.Add(new SqlParameter(string.Format("@neededSeats{0}", i + 1), neededSeats[i]));

            }


            try
            {
                db.Execute("sp_SetTrainingTitleMandatorNeededSeats", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Update the assigned seats of the given organisationUnit for the given training.
        /// </summary>
        /// <param name="training_id"></param>
        /// <param name="organisationUnit_id"></param>
        /// <param name="seatCount"></param>
        public static void SetTrainingMandatorAssignedSeats(Guid training_id, Guid organisationUnit_id, int seatCount)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@training_id", training_id));
            parameters.Add(new SqlParameter("@organisationUnit_id", organisationUnit_id));
            // The count is passed through unchecked; any range rule, such as rejecting negatives,
            // lives in the procedure.
            parameters.Add(new SqlParameter("@seatCount", seatCount));

            try
            {
                db.Execute("sp_SetTrainingMandatorAssignedSeats", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Sets the released seats of the given mandator for the given training.
        /// </summary>
        /// <param name="training_id"></param>
        /// <param name="mandator_id"></param>
        /// <param name="releasedSeatCount"></param>
        public static void SetTrainingMandatorReleasedSeats(Guid training_id, Guid mandator_id, int releasedSeatCount)
        {
            DbAccess db = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@training_id", training_id));
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            // Released seats are set per mandator here; the method below does the same per
            // organisation unit through its own procedure.
            parameters.Add(new SqlParameter("@releasedSeatCount", releasedSeatCount));

            try
            {
                db.Execute("sp_SetTrainingMandatorReleasedSeats", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Sets the released seats of the given organisation unit for the given training.
        /// </summary>
        public static void SetTrainingOrgUnitReleasedSeats
        (
           Guid training_id,
            Guid organisationUnit_id,
            int releasedSeatCount)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@training_id", training_id));
            parameters.Add(new SqlParameter("@organisationUnit_id", organisationUnit_id));
            parameters.Add(new SqlParameter("@releasedSeatCount", releasedSeatCount));

            // Here the connection is released by disposing DbAccess at the end of the using block
            // rather than by CloseConnection.
            using (var adb = new DbAccess())
            {
                adb.Execute("sp_SetTrainingOrgUnitReleasedSeats", parameters);
            }
        }


        /// <summary>
        /// Returns a datatable containing the seat counts for the given training.
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="organisationUnit_ids"></param>
        /// <param name="training_id"></param>
        /// <param name="onlyWhenReleasedSeatsExist"></param>
        /// <param name="multimandator"></param>
        /// <returns></returns>
        public static DataTable SelectSeatCounts(
            Guid? mandator_id,
            List<Guid> organisationUnit_ids,
            Guid training_id,
            bool onlyWhenReleasedSeatsExist,
            bool multimandator)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Without a mandator, @mandator_id is omitted entirely rather than sent as null.
            if (mandator_id != null)
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }

            // The list of unit ids is converted by DbUtil.Param into a single parameter for the
            // procedure.
            parameters.Add(DbUtil.Param("@organisationUnit_ids", organisationUnit_ids));
            parameters.Add(new SqlParameter("@training_id", training_id));
            // Both flags are sent as 1/0 ints.
            parameters.Add(new SqlParameter("@onlyWhenReleasedSeatsExist", Convert.ToInt32(onlyWhenReleasedSeatsExist ? 1 : 0)));
            parameters.Add(new SqlParameter("@multimandator", multimandator ? 1 : 0));
            DataSet ds = null;

            try
            {
                ds = db.GetDataSetRows("sp_GetTrainingSeatCounts", parameters);

                // Only the first table is used. A missing or empty DataSet makes the method return
                // null.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                // The DataSet is disposed and the connection closed on every path, including after
                // the table has been handed back.
                if (ds != null)
                    ds.Dispose();

                db.CloseConnection();
            }

            return null;
        }


        /// <summary>
        /// Returns a datatable containing user ids and user full names, for the given training, that use or do use a released seat.
        /// </summary>
        /// <param name="training_id"></param>
        /// <param name="requestingUser_id">User on behalf a report will be created. If request user organisation unit is in the 
        /// returned list than all organisation units are returned.</param>
        /// <returns></returns>
        public static List<Tuple<int, string>> GetUsersUsingReleasedSeats(Guid training_id, int requestingUser_id, bool requestingUserCanSeeAllOus)
        {
            // The anonymous object's property names become @training_id, @requestingUser_id and
            // @requestingUserCanSeeAllOus, matching the placeholders in the query text below.
            var dynamicParameters = new DynamicParameters(new
            {
                training_id,
                requestingUser_id,
                requestingUserCanSeeAllOus
            });
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();

                // Dapper splits each row at the organisationUnit_ids column: the columns before it
                // feed user_id and that column feeds the string. Each row becomes a (user_id,
                // organisationUnit_ids) tuple, not the user name the summary mentions.
                return connection.Query("SELECT * FROM dbo.fn_GetUsersBookedOnReleasedSeats(@training_id, @requestingUser_id, @requestingUserCanSeeAllOus)",
                    (int user_id, string organisationUnit_ids) =>
                        new Tuple<int, string>(user_id, organisationUnit_ids),
                    dynamicParameters, splitOn: "organisationUnit_ids",
                    commandTimeout: Database.CommandTimeout,
                    commandType: System.Data.CommandType.Text)
                    .ToList();
            }
        }

        /// <summary>
        /// Get a list of all the training ids with seats in the ou.
        /// </summary>
        /// <param name="ouId"></param>
        /// <param name="oldParent"></param>
        /// <returns></returns>
        public static List<Guid> GetAllTrainingsIntheFurutreWithSeatsInOU(Guid ouId, Guid? oldParent)
        {
            // The connection is disposed when the using block ends, also when the query throws.
            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();

                // Runs the procedure with @ouId and @oldParent, oldParent possibly null, and reads
                // the first column of each row as a Guid.
                return connection.Query<Guid>(
                    "sp_GetAllTrainingsIntheFurutreWithSeatsInOU",
                    new
                    {
                        ouId,
                        oldParent,
                    },
                    commandTimeout: Database.CommandTimeout,
                    commandType: System.Data.CommandType.StoredProcedure)
                    .ToList();
            }
        }

        /// <summary>
        /// Asks the database whether child lies below parent, reading the answer from the number
        /// that DbAccess.Execute returns for fn_BelowOrgUnit.
        /// </summary>
        public static bool IsChildOrganisationUnit(Guid child, Guid parent)
        {
            bool ret = false;
            using (DbAccess db = new DbAccess())
            {
                List<SqlParameter> parameters = new List<SqlParameter>
                {
                    new SqlParameter("@child", child),
                    new SqlParameter("@parent", parent)
                };

                // Any non-zero result counts as true, and 0 counts as false.
                ret = db.Execute("fn_BelowOrgUnit", parameters) != 0;
            }
            return ret;
        }

        /// <summary>
        /// Calls the database function fn_GetTrainingBookedUserCount.
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="organisationUnit_ids"></param>
        /// <param name="training_id"></param>
        /// <returns></returns>
        public static int GetTrainingBookedUsersCount(
            Guid? mandator_id,
            List<Guid> organisationUnit_ids,
            Guid training_id)
        {
            int ret = 0;
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Without a mandator, @mandator_id is left out and the count is scoped only by the
            // unit list and training.
            if (mandator_id != null)
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            }

            parameters.Add(DbUtil.Param("@organisationUnit_ids", organisationUnit_ids));
            parameters.Add(new SqlParameter("@training_id", training_id));

            using (DbAccess db = new DbAccess())
            {
                // The count is whatever Execute returns for the function. Disposing DbAccess at
                // the end of the block releases the connection.
                ret = db.Execute("fn_GetTrainingBookedUserCount", parameters);
            }

            return ret;
        }
        #endregion Training Application


        /// <summary>
        /// Returns a datatable containing training titles available for user reservations.
        /// </summary>
        /// <param name="mandatorId"></param>
        /// <returns></returns>
        public static DataTable GetAllTrainingTitlesAvailableForUserReservations(Guid mandatorId)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@mandatorId", mandatorId));

            try
            {
                // Only the mandator id is sent; which titles count as available is decided by the
                // procedure.
                var ds = db.GetDataSetRows("sp_GetAllTrainingTitlesAvailableForUserReservations", parameters);

                // Returns the first table, or null when the procedure yields no tables.
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Get users to be added to the training reservations.
        /// </summary>
        /// <param name="mandatorId"></param>
        /// <param name="trainingTitleId"></param>
        /// <param name="searchText"></param>
        /// <param name="orgUnitIds"></param>
        /// <param name="orderBy"></param>
        /// <param name="sortOrder"></param>
        /// <param name="cursorPos"></param>
        /// <param name="maxRecords"></param>
        /// <param name="maxRecordsInDatabase"></param>
        /// <returns></returns>
        public static DataTable GetTrainingEventsReservationUsersList(
            Guid mandatorId,
            string searchText,
            Guid? trainingTitleId,
            List<Guid> orgUnitIds,
            List<int> targetGroupIds,
            bool isReservedFilter,
            string orderBy,
            int sortOrder,
            int cursorPos,
            int? maxRecords,
            ref int maxRecordsInDatabase)
        {
            // The free search text is split by DbUtil.SplitSeachPattern into two patterns, sent as
            // @pattern1 and @pattern2.
            Tuple<string, string> patterns = DbUtil.SplitSeachPattern(searchText, true);
            DbAccess db = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@mandatorId", mandatorId));
            parameters.Add(new SqlParameter("@pattern1", patterns.Item1));
            parameters.Add(new SqlParameter("@pattern2", patterns.Item2));
            // A null or Guid.Empty title id leaves @trainingTitleId out, so no title filter is
            // applied.
            if (trainingTitleId.HasValue && trainingTitleId.Value != Guid.Empty)
            {
                parameters.Add(new SqlParameter("@trainingTitleId", trainingTitleId.Value));
            }

            parameters.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));

            // Without maxRecords, the procedure gets no @maxRecords and uses its own limit, if
            // any.
            if (maxRecords.HasValue)
            {
                parameters.Add(new SqlParameter("@maxRecords", maxRecords.Value));
            }

            if (!String.IsNullOrEmpty(orderBy))
            {
                // The sort column name is lowercased before sending. Null or empty leaves @orderBy
                // out.
                parameters.Add(new SqlParameter("@orderBy", orderBy.ToLower()));
            }

            parameters.Add(new SqlParameter("@cursorPos", cursorPos));
            parameters.Add(new SqlParameter("@sortOrder", sortOrder));            parameters.Add(new SqlParameter("@isReservedFilter", isReservedFilter));

            // The output parameter is seeded with the caller's current value and set to
            // InputOutput, so the procedure can read it and write back the total record count.
            SqlParameter op = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            op.Direction = ParameterDirection.InputOutput;
            parameters.Add(op);

            try
            {
                var ds = db.GetDataSetRows("sp_GetTrainingEventsReservationUsersList", parameters);

                if (ds != null && ds.Tables.Count > 0)
                {
                    // The total is read back only when a table came back. Otherwise
                    // maxRecordsInDatabase keeps its incoming value and null is returned. A DBNull
                    // output becomes an empty string here, which int.Parse rejects with a
                    // FormatException.
                    maxRecordsInDatabase = int.Parse(op.Value.ToString());
                    return ds.Tables[0];
                }
            }
            finally
            {
                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Get the organizer by the training id.
        /// If the oraganizer is null than the the parent organizer is returned.
        /// </summary>
        /// <param name="training_id"></param>
        /// <returns></returns>
        public static Guid? GetTrainingOrganizerId(Guid? training_id)
        {
            // A null id returns null without opening a connection.
            if (training_id == null)
                return null;

            Guid? ret = null;

            using (SqlConnection connection = Database.CreateConnection())
            {
                connection.Open();
                // Calls the scalar function with Dapper and converts the returned object with
                // CommonHelper.GetGuidNullable. Per the summary, the function falls back to the
                // parent organizer when the training has none.
                ret = CommonHelper.GetGuidNullable(connection.ExecuteScalar("SELECT dbo.fn_GetTrainingOrganizerId(@training_id)", new { training_id = training_id.Value }));
            }

            return ret;
        }
    }
}
