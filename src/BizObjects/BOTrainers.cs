/*
 * Gives static data access for trainers: lookup, paged and filtered lists, create, change and
 * delete, and assigning trainers to training events. Most methods build a SqlParameter list, call
 * one stored procedure through a fresh DbAccess, and close it in a finally block or a using block
 * before returning the first result table, row or view. The two Dapper queries open their own
 * connection from Database.CreateConnection instead. The GetSortSpec helpers turn a grid column or
 * caption plus a direction into the integer @sortOrder that the list procedures take. Removing a
 * trainer from Teams meetings chains GetActiveTrainingsForTrainer, TrainingEventModel.InitPageData
 * and MsTeamsTrainingValidator.
 */
using Dapper;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.MsTeams;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Has no instance state; every member is static and shares only the logger, so calls need no
    /// set order.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOTrainers
    {
        /// <summary>
        /// Used by GetUsers to log swallowed database errors and by
        /// RemoveTrainerFromMSOnlineMeeting to log failed Teams updates.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTrainers));

        #region Constants
        /// <summary>
        /// Spaltenbezeichner
        /// </summary>
        public static class ColumnNames
        {
            /// <summary>
            /// Only LastName, FirstName, Login and ContactPerson are matched by GetSortSpec;
            /// passing TrainerId, UserId or MandatorId there falls back to sorting by last name.
            /// </summary>
            public static readonly string TrainerId = "id";
            public static readonly string FirstName = "firstName";
            public static readonly string LastName = "lastName";
            public static readonly string Login = "login";
            public static readonly string ContactPerson = "contactPerson";
            public static readonly string UserId = "user_id";
            public static readonly string MandatorId = "mandator_id";
        }
        #endregion
        #region Enums
        [Serializable]
        public enum SortSpec
        {
            /// <summary>
            /// Each Desc member must directly follow its Asc member: the GetSortSpec methods build
            /// a descending order by adding 1 to the ascending one, e.g. FirstNameAsc (2) + 1 =
            /// FirstNameDesc (3).
            /// </summary>
            LastNameAsc,
            LastNameDesc,
            FirstNameAsc,
            FirstNameDesc,
            LoginNameAsc,
            LoginNameDesc,
            ContactPersonNameAsc,
            ContactPersonNameDesc
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Unknown column names keep the LastNameAsc default. A null columnName throws a
        /// NullReferenceException, because Equals is called on it. The match is exact and
        /// case-sensitive.
        /// </summary>
        public static SortSpec GetSortSpec(String columnName, bool sortAscending)
        {
            SortSpec sortOrder = SortSpec.LastNameAsc;

            if (columnName.Equals(ColumnNames.LastName))
            {
                sortOrder = SortSpec.LastNameAsc;
            }
            else if (columnName.Equals(ColumnNames.FirstName))
            {
                sortOrder = SortSpec.FirstNameAsc;
            }
            else if (columnName.Equals(ColumnNames.Login))
            {
                sortOrder = SortSpec.LoginNameAsc;
            }
            else if (columnName.Equals(ColumnNames.ContactPerson))
            {
                sortOrder = SortSpec.ContactPersonNameAsc;
            }
            // Moves to the Desc partner by adding 1. For example, "login" with sortAscending false
            // gives LoginNameAsc (4) + 1 = LoginNameDesc (5).
            if (!sortAscending)
            {
                sortOrder = (SortSpec)(((int)sortOrder) + 1);
                return sortOrder;
            }
            return sortOrder;
        }

        /// <summary>
        /// Maps a localisation caption key to a sort order. There is no case for ContactPerson, so
        /// this overload never returns a ContactPerson order. If caption is null, the result is
        /// LastNameAsc whatever ascDesc is.
        /// </summary>
        public static SortSpec GetSortSpec(String caption, String ascDesc)
        {
            SortSpec sortOrder = SortSpec.LastNameAsc;

            if (caption != null)
            {
                switch (caption)
                {
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.LastName":
                        sortOrder = SortSpec.LastNameAsc;
                        break;
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.FirstName":
                        sortOrder = SortSpec.FirstNameAsc;
                        break;
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.LoginName":
                        sortOrder = SortSpec.LoginNameAsc;
                        break;
                }
                // Only the exact lowercase "desc" flips the direction; "DESC" stays ascending. If
                // caption is set and ascDesc is null, this throws. An unknown caption with "desc"
                // gives LastNameDesc.
                if (ascDesc.Equals("desc"))
                {
                    sortOrder += 1;
                }
            }
            return sortOrder;
        }

        /// <summary>
        /// Uses the same caption keys as the trainer overload but returns BOUser.SortSpec, and
        /// LoginName maps to CodeNameAsc.
        /// </summary>
        public static BOUser.SortSpec GetSortSpecForUsers(String caption, String ascDesc)
        {
            BOUser.SortSpec sortOrder = BOUser.SortSpec.LastNameAsc;

            if (caption != null)
            {
                switch (caption)
                {
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.LastName":
                        sortOrder = BOUser.SortSpec.LastNameAsc;
                        break;
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.FirstName":
                        sortOrder = BOUser.SortSpec.FirstNameAsc;
                        break;
                    case ":AdminTool.Teilnehmer.AdminInternalTrainers.Caption.LoginName":
                        sortOrder = BOUser.SortSpec.CodeNameAsc;
                        break;
                }
                if (ascDesc.Equals("desc"))
                {
                    // Picks the BOUser.SortSpec value whose integer follows the ascending one. The
                    // cast goes through int because the enum belongs to another class.
                    sortOrder = (BOUser.SortSpec)(((int)sortOrder) + 1);
                }
            }
            return sortOrder;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the first row of the first result table, or null when there is no data set, no
        /// table or no row.
        /// </summary>
        public static DataRow Select(Guid id)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@id", id));

            try
            {
                DataSet results = data.GetDataSetRows("sp_GetTrainer", paramList);
                return (results == null || results.Tables == null || results.Tables.Count == 0 || results.Tables[0].Rows.Count == 0)
                    ? null
                    : results.Tables[0].Rows[0];
            }
            finally
            {
                // The connection is closed even when the procedure throws, and the caller gets a
                // detached DataRow.
                data.CloseConnection();
            }
        }

        /// <summary>
        /// Unlike Select(Guid), returns the whole first table, which may be empty. Null is returned
        /// only when no table comes back.
        /// </summary>
        public static DataTable GetTrainerByName(Guid mandator_id, string firstName, string lastName)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@mandator_id", mandator_id));
            paramList.Add(new SqlParameter("@firstName", firstName));
            paramList.Add(new SqlParameter("@lastName", lastName));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainersByName", paramList);
                return (results == null || results.Tables == null || results.Tables.Count == 0) ? null : results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Follows the same null-on-empty and first-row pattern as Select(Guid), against
        /// sp_GetTrainerOrUser.
        /// </summary>
        public static DataRow GetTrainerOrUser(Guid id)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@id", id));
            try
            {
                DataSet results = data.GetDataSetRows("sp_GetTrainerOrUser", paramList);
                return (results == null || results.Tables == null || results.Tables.Count == 0 || results.Tables[0].Rows.Count == 0)
                    ? null
                    : results.Tables[0].Rows[0];
            }
            finally
            {
                data.CloseConnection();
            }
        }

        /// <summary>
        /// Convenience overload for the older int page size. It always passes onlyVisible as false.
        /// </summary>
        public static DataTable Select(Guid mandatorId, bool multiMandator, bool? isInternal, string filter, Guid? trainingTitleId, SortSpec sortOrder, int pageSize, int firstRowIndex, ref int allRows)
            => Select(mandatorId, multiMandator, isInternal, filter, trainingTitleId, sortOrder, pageSize, firstRowIndex, false, ref allRows);

        /// <summary>
        /// Returns one page of trainers and writes the total match count back into allRows. The
        /// caller's allRows value is also sent as the input half of the InputOutput parameter.
        /// </summary>
        public static DataTable Select(Guid mandator_id, bool multiMandator, bool? isInternal, string filter, Guid? trainingTitleId, SortSpec sortOrder,
      int? pageSize, int firstRowIndex, bool onlyVisible, ref int allRows)
        {
            // Splits the free-text filter into the two patterns that the procedure takes as
            // @pattern1 and @pattern2.
            var (pattern1, pattern2) = DbUtil.SplitSeachPattern(filter, true);

            // The procedure reports the total number of matching rows through this parameter. It
            // is kept in a local so its Value can be read after the call.
            var reader = new SqlParameter("@recordsInDatabase", allRows) { Direction = ParameterDirection.InputOutput };
            int? i = null;
            // Maps the three-state isInternal to the @internal parameter: true becomes 1, false
            // becomes 0, and null leaves the parameter without a value so internal and external
            // trainers are not filtered apart.
            if (isInternal != null)
            {
                i = isInternal.Value ? 1 : 0;
            }

            var paramList = new List<SqlParameter>
                {
                    new SqlParameter("@pattern1", SqlDbType.NVarChar) { Value = pattern1 },
                    new SqlParameter("@pattern2", SqlDbType.NVarChar) { Value = pattern2 },
                    new SqlParameter("@multiMandator", Convert.ToInt32(multiMandator ? 1 : 0)),
                    new SqlParameter("@internal", SqlDbType.Int) { Value = i },
                    new SqlParameter("@sortOrder", (int)sortOrder),
                    new SqlParameter("@cursorPos", firstRowIndex),
                    new SqlParameter("@onlyVisible", Convert.ToInt32(onlyVisible ? 1 : 0)),
                    reader
                };

            if (trainingTitleId != null)
            {
                paramList.Add(new SqlParameter("@trainingTitleId", trainingTitleId.Value));
            }

            // Guid.Empty means no mandator, so @mandator_id is left out and the procedure's
            // default applies.
            if (mandator_id != Guid.Empty)
            {
                paramList.Add(new SqlParameter("@mandator_id", mandator_id));
            }

            // A null or -1 pageSize leaves out @recordsPerPage, which asks for all rows from
            // cursorPos on.
            if (pageSize != null && pageSize != -1)
            {
                paramList.Add(new SqlParameter("@recordsPerPage", pageSize));
            }

            using (DbAccess data = new DbAccess())
            {
                var dataSet = data.GetDataSetRows("sp_GetTrainers", paramList);
                // The output value is only set after the procedure has run, so it must be read
                // after GetDataSetRows and inside the using block.
                allRows = int.Parse(reader.Value.ToString());
                return (dataSet == null || dataSet.Tables.Count == 0) ? null : dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Lists users and trainers for the user picker within what the current user may see, one
        /// page at a time. The total count goes into maxRecordsInDatabase. Any failure is logged
        /// and returns null with a count of 0 instead of throwing.
        /// </summary>
        public static DataTable GetUsers(Guid? mandatorId, AppUser user, SortSpec sortSpec, int cursorPos, int maxRecords,
            string filterString, string login, int? roleID, bool? onlyWithMail, bool? isTrainer, ref int maxRecordsInDatabase, string division, List<Guid> ou_ids, List<int> targetGroup_ids)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            maxRecordsInDatabase = 0;
            if (!string.IsNullOrEmpty(filterString))
            {
                // Upper-cases the filter before it is split into search patterns.
                filterString = filterString.ToUpper();
            }

            int? currentUserID = user.UserId;

            var (pattern1, pattern2) = DbUtil.SplitSeachPattern(filterString, true);

            var paramList = new List<SqlParameter>
                {
                    new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserID },
                    new SqlParameter("@pattern1", pattern1),
                    new SqlParameter("@pattern2", pattern2),
                    new SqlParameter("@sortOrder", (int)sortSpec)
                };

            // A null org-unit list is sent as an empty list rather than a null table parameter.
            paramList.Add(DbUtil.Param("@orgUnitIds", ou_ids ?? new List<Guid>()));
            // A null list, an empty list, or any list that holds -1 is sent as an empty list. For
            // example, {3, -1} sends {} and {3, 5} sends {3, 5}.
            paramList.Add(DbUtil.Param("@targetGroupIds", targetGroup_ids != null && targetGroup_ids.Count > 0 && !targetGroup_ids.Contains(-1) ? targetGroup_ids : new List<int>()));

            // -1 is the sentinel for no paging. The parameter is still added but with no value.
            paramList.Add(-1 != cursorPos ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int));
            paramList.Add(-1 != maxRecords ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int));
            // Users with FcnIsAuthorizedForAllTGs get a @tgm_user_id with no value. Everyone else
            // is limited by their own user id.
            paramList.Add(user.HasFunction(Function.FcnIsAuthorizedForAllTGs) ?
                new SqlParameter("@tgm_user_id", SqlDbType.Int) : new SqlParameter("@tgm_user_id", user.UserId));
            // A null or -1 roleID means any role. onlyWithMail only filters when it is true; false
            // and null both send no value.
            paramList.Add((roleID == null || roleID == -1) ? new SqlParameter("@role_id", SqlDbType.Int) : new SqlParameter("@role_id", roleID));
            paramList.Add((onlyWithMail != null && (bool)onlyWithMail) ? new SqlParameter("@onlyWithMail", 1) : new SqlParameter("@onlyWithMail", SqlDbType.Int));
            paramList.Add((!string.IsNullOrEmpty(division)) ? new SqlParameter("@division", division) : new SqlParameter("@division", SqlDbType.NVarChar));
            paramList.Add((!string.IsNullOrEmpty(login)) ? new SqlParameter("@login", login) : new SqlParameter("@login", SqlDbType.NVarChar));
            // A null mandatorId or isTrainer is still added, as a parameter with no value.
            paramList.Add(mandatorId != null ? new SqlParameter("@mandator_id", mandatorId) : new SqlParameter("@mandator_id", null));
            paramList.Add(isTrainer != null ? new SqlParameter("@isTrainer", isTrainer.Value) : new SqlParameter("@isTrainer", null));

            var data = new DbAccess();
            DataSet aDataset = null;

            try
            {
                // A nonzero return code is turned into a DatabaseException. That exception is
                // caught below like any other error, so callers only ever see null.
                int result = data.GetDataSetRows(out aDataset, "sp_GetUsersTrainersByFilter", paramList);
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetUsersTrainersByFilter", result);
                }
                // The total count is repeated on every row, so it is read from the first row. An
                // empty page leaves it at 0.
                if (aDataset.Tables[0].Rows.Count > 0)
                {
                    maxRecordsInDatabase = CommonHelper.GetInt(aDataset.Tables[0].Rows[0]["recordsInDatabase"], 0);
                }
                return aDataset.Tables[0];
            }
            catch (Exception e)
            {
                log.Warn("Caught Exception: ", e);
                maxRecordsInDatabase = 0;
                return null;
            }
            finally
            {
                data.CloseConnection();
                // Runs after the return value has been taken, so the DataTable handed back belongs
                // to a data set that has been disposed.
                aDataset?.Dispose();
            }
        }

        /// <summary>
        /// Returns all trainers of the mandator, internal and external, as a view sorted by a
        /// display name. It asks for one page of int.MaxValue rows from index 1.
        /// </summary>
        public static DataView Select(Guid mandatorId, bool multiMandator, Guid? trainingTitleId)
        {
            var allRows = 0;
            var table = Select(mandatorId, multiMandator, null, null, trainingTitleId, SortSpec.LastNameAsc, int.MaxValue, 1, ref allRows);
            // Adds a computed column built from an expression. A row with lastName "B" and
            // firstName "A" gets name "B, A", and the view is sorted on that name.
            table.Columns.Add("name", typeof(string), "lastName + ', ' + firstName");
            var result = table.DefaultView;
            result.Sort = "name ASC";
            return result;
        }

        /// <summary>
        /// Same as the Select overload above, except that isInternal is true, so only internal
        /// trainers are returned, also sorted by the computed name.
        /// </summary>
        public static DataView SelectInternal(Guid mandatorId, bool multiMandator, Guid? trainingTitleId)
        {
            var allRows = 0;
            var table = Select(mandatorId, multiMandator, true, null, trainingTitleId, SortSpec.LastNameAsc, int.MaxValue, 1, ref allRows);
            table.Columns.Add("name", typeof(string), "lastName + ', ' + firstName");
            var result = table.DefaultView;
            result.Sort = "name ASC";
            return result;
        }

        public static Guid Create(Guid? mandatorId, bool multiMandator, int? userId,
            string lastName, string firstName, string telephoneNumber, string email, string company, string street, string zip,
            string city, string fee, string description, int? contactPersonID, bool isQualifiedTrainer = false, bool trainerTeamsLinkFeatureEnabled = false)
        {
            var trainerIdParam = new SqlParameter("@trainerId", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };

            List<SqlParameter> paramList = new List<SqlParameter> {
                new SqlParameter("@mandatorId", mandatorId),
                new SqlParameter("@multiMandator",Convert.ToInt32(multiMandator ? 1 : 0)),
                new SqlParameter("@userId", userId),
                new SqlParameter("@lastName", lastName),
                new SqlParameter("@firstName", firstName),
                new SqlParameter("@telephoneNumber", telephoneNumber),
                new SqlParameter("@email", email),
                new SqlParameter("@company", company),
                new SqlParameter("@street", street),
                new SqlParameter("@zip", zip),
                new SqlParameter("@city", city),
                new SqlParameter("@fee", fee),
                new SqlParameter("@description", description),
                new SqlParameter("@contactPersonID", contactPersonID),
                new SqlParameter("@isQualifiedTrainer", isQualifiedTrainer ? 1 : 0),
                 new SqlParameter("@trainerTeamsLinkFeatureEnabled", trainerTeamsLinkFeatureEnabled ? 1 : 0),
                trainerIdParam,
            };

            using (DbAccess data = new DbAccess())
            {
                var count = data.Execute("sp_CreateTrainer", paramList);
                // Zero or one affected row is accepted. More than one throws, and the message
                // carries the mandator and user ids for diagnosis.
                if (count > 1)
                {
                    throw new DatabaseException($"[MandatorId={mandatorId} userID={userId}]", "sp_CreateTrainer", count);
                }
                // ReSharper disable once PossibleInvalidOperationException
                return CommonHelper.GetGuid(trainerIdParam.Value);
            }
        }

        /// <summary>
        /// Updates the stored fields of an existing trainer by id. isQualifiedTrainer defaults to
        /// false, so callers that leave it out clear the flag.
        /// </summary>
        public static void Change(Guid id, string lastName, string firstName, string telephoneNumber, string email, string company, string street, string zip,
            string city, string fee, string description, int? contactPersonID, bool isQualifiedTrainer = false)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@id", id));
            paramList.Add(new SqlParameter("@lastName", lastName));
            paramList.Add(new SqlParameter("@firstName", firstName));
            paramList.Add(new SqlParameter("@telephoneNumber", telephoneNumber));
            paramList.Add(new SqlParameter("@email", email));
            paramList.Add(new SqlParameter("@company", company));
            paramList.Add(new SqlParameter("@street", street));
            paramList.Add(new SqlParameter("@zip", zip));
            paramList.Add(new SqlParameter("@city", city));
            paramList.Add(new SqlParameter("@fee", fee));
            paramList.Add(new SqlParameter("@description", description));
            paramList.Add(new SqlParameter("@contactPersonID", contactPersonID));
            paramList.Add(new SqlParameter("@isQualifiedTrainer", isQualifiedTrainer ? 1 : 0));

            try
            {
                int rowCount = data.Execute("sp_ChangeTrainer", paramList);
                // Zero affected rows is not treated as an error here; only more than one row
                // throws.
                if (rowCount > 1)
                {
                    throw new DatabaseException("sp_ChangeTrainer", rowCount);
                }
            }
            finally
            {
                data.CloseConnection();
            }
        }

        /// <summary>
        /// Änderung der Kontaktpersonen ID für einen Trainer
        /// </summary>
        public static void ChangeContactPerson(Guid? id, int? userId, int contactPersonID)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            // The trainer can be named by its trainer id, its user id or both. Each is sent only
            // when it is given.
            if (id != null)
            {
                paramList.Add(new SqlParameter("@id", id.Value));
            }

            if (userId != null)
            {
                paramList.Add(new SqlParameter("@user_id", userId.Value));
            }

            // A contactPersonID of 0 or less leaves out @contactPersonID, so the procedure's
            // default applies.
            if (contactPersonID > 0)
            {
                paramList.Add(new SqlParameter("@contactPersonID", contactPersonID));
            }

            try
            {
                int rowCount = data.Execute("sp_ChangeTrainerContactPerson", paramList);
                if (rowCount > 1)
                {
                    throw new DatabaseException("sp_ChangeTrainerContactPerson", rowCount);
                }
            }
            finally
            {
                data.CloseConnection();
            }
        }

        public static void Delete(Guid id, int currentUserId)
        {
            DeleteTrainerPhysical(id, null, currentUserId);
        }

        /// <summary>
        /// Deletes the trainer that belongs to a user id and passes the Teams-link flag through to
        /// the procedure.
        /// </summary>
        public static void Delete(int userId, int currentUserId, bool trainerTeamsLinkFeatureEnabled)
        {
            DeleteTrainerPhysical(null, userId, currentUserId, trainerTeamsLinkFeatureEnabled);
        }

        /// <summary>
        /// Lists the trainers for a training event, optionally narrowed to a hotel and a global
        /// search text. Both search patterns are sent as NVarChar(128).
        /// </summary>
        public static DataTable SelectForTraining(Guid trainingId, Guid? hotelId = default(Guid?), string globalSearch = null)
        {
            var (pattern1, pattern2) = DbUtil.SplitSeachPattern(globalSearch, true);

            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@trainingId", trainingId),
                new SqlParameter("@pattern1", SqlDbType.NVarChar, 128) { Value = pattern1 },
                new SqlParameter("@pattern2", SqlDbType.NVarChar, 128) { Value = pattern2 },
            };

            if (hotelId.HasValue)
            {
                paramList.Add(new SqlParameter("@hotel_id", hotelId.Value));
            }

            using (DbAccess data = new DbAccess())
            {
                DataSet results = data.GetDataSetRows("sp_GetTrainersForTrainingEvent", paramList);
                return (results == null || results.Tables.Count == 0) ? null : results.Tables[0];
            }
        }

        /// <summary>
        /// The trainers of the training event for the upload to the virtual class room (column MasterData_TrainerDataID: the trainer's id).
        /// </summary>
        public static DataTable SelectForOptimizedUpload(Guid trainingId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@trainingId", trainingId)
            };

            using (DbAccess data = new DbAccess())
            {
                DataSet results = data.GetDataSetRows("sp_GetTrainersForOptimizedUpload", paramList);
                return (results == null || results.Tables.Count == 0) ? null : results.Tables[0];
            }
        }

        /// <summary>
        /// includingOldAssignments is sent as 1 or 0.
        /// </summary>
        public static DataTable SelectForTrainingAndUser(Guid trainingId, int userId, bool includingOldAssignments = false)
        {
            List<SqlParameter> paramList = new List<SqlParameter>
            {
                new SqlParameter("@training_id", trainingId),
                new SqlParameter("@user_id", userId),
                new SqlParameter("@includingOldAssignments", Convert.ToInt32(includingOldAssignments ? 1 : 0))
            };

            using (DbAccess data = new DbAccess())
            {
                DataSet results = data.GetDataSetRows("sp_GetTrainersForTrainingEventAndUser", paramList);
                return (results == null || results.Tables.Count == 0) ? null : results.Tables[0];
            }
        }

        /// <summary>
        /// The return value is true when the affected count is anything other than exactly 1, and
        /// false when exactly one row was written. virtualSessionCode is only sent when it is not
        /// empty.
        /// </summary>
        public static bool ApplyTrainerToTrainingEvent(Guid trainerId, Guid trainingId, int sortOrder, string virtualSessionCode = null)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@trainerId", trainerId));
            paramList.Add(new SqlParameter("@trainingId", trainingId));
            paramList.Add(new SqlParameter("@sortOrder", sortOrder));
            if (!string.IsNullOrEmpty(virtualSessionCode))
            {
                paramList.Add(new SqlParameter("@virtualSessionCode", virtualSessionCode));
            }

            try
            {
                int count = data.Execute("sp_ApplyTrainerToTrainingEvent", paramList);
                return count != 1;
            }
            finally
            {
                data.CloseConnection();
            }
        }

        /// <summary>
        /// Passes a null trainer id, so every trainer is removed from the event.
        /// </summary>
        public static void RemoveTrainersFromTrainingEvent(Guid trainingId)
        {
            RemoveTrainersFromTrainingEvent(trainingId, null);
        }

        public static void RemoveTrainersFromTrainingEvent(Guid trainingId, Guid? trainerId)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@trainingId", trainingId));
            // Given a trainerId, only that trainer is unassigned; without one, the procedure
            // receives only @trainingId. The affected count is ignored.
            if (trainerId != null)
            {
                paramList.Add(new SqlParameter("@trainerId", trainerId.Value));
            }

            try
            {
                data.Execute("sp_RemoveTrainersFromTrainingEvent", paramList);
            }
            finally
            {
                data.CloseConnection();
            }
        }

        /// <summary>
        /// Shared by both Delete overloads, each of which sets exactly one of id and userId.
        /// Parameters that are null are left out.
        /// </summary>
        private static void DeleteTrainerPhysical(Guid? id, int? userId, int? currentUserId, bool trainerTeamsLinkFeatureEnabled = false)
        {
            DbAccess data = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();

            if (id != null)
                paramList.Add(new SqlParameter("@id", id.Value));

            if (userId != null)
                paramList.Add(new SqlParameter("@userId", userId.Value));

            if (currentUserId != null)
                paramList.Add(new SqlParameter("@current_user_id", currentUserId.Value));
            paramList.Add(new SqlParameter("@trainerTeamsLinkFeatureEnabled", trainerTeamsLinkFeatureEnabled ? 1 : 0));

            try
            {
                int count = data.Execute("sp_DeleteTrainerPhysical", paramList);
                // Stricter than the other writes: any nonzero count throws, so the procedure is
                // expected to report 0 on success.
                if (count != 0)
                {
                    throw new DatabaseException("sp_DeleteTrainerPhysical", count);
                }
            }
            finally
            {
                data.CloseConnection();
            }
        }

        public static DataTable GetContactPersonsForTrainers(Guid mandatorID, int currentUser_id)
        {
            DataTable dt = new DataTable();
            DbAccess data = new DbAccess();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                if (mandatorID != Guid.Empty)
                {
                    paramList.Add(new SqlParameter("@mandator_id", mandatorID));
                }
                paramList.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser_id });
                dt = data.GetDataSetRows("sp_GetContactPersonsForTrainers", paramList).Tables[0];
            }
            finally
            {
                data.CloseConnection();
            }
            return dt;
        }

        /// <summary>
        /// The view is returned after the connection is closed, which works because the data has
        /// already been loaded into the data set. It is sorted by the fullName column that the
        /// procedure returns.
        /// </summary>
        public static DataView GetTrainersForContactPerson(int contactPersonID)
        {
            DbAccess data = new DbAccess();
            try
            {
                List<SqlParameter> paramList = new List<SqlParameter>();
                paramList.Add(new SqlParameter("@contactPersonID", contactPersonID));
                var result = data.GetDataSetRows("sp_GetTrainersForContactPerson", paramList).Tables[0].DefaultView;
                result.Sort = "fullName ASC";
                return result;
            }
            finally
            {
                data.CloseConnection();
            }
        }

        /// <summary>
        /// bestimmt, ob ein Benuter für ein Training als Trainer eingetragen ist
        /// </summary>
        public static bool IsTrainerForTraining(Guid training_id, int user_id)
        {
            bool ret = false;
            using (DbAccess data = new DbAccess())
            {
                var param = new List<SqlParameter>() {
                        new SqlParameter("@training_id", training_id),
                        new SqlParameter("@user_id", user_id),
                    };
                // Any nonzero result of Execute counts as being a trainer for the training.
                ret = data.Execute("fn_IsTrainerFor", param) != 0;
            }
            return ret;
        }

        public static List<TrainerFeedbackData> GetTrainingFeedbackStatusPerTrainer(Guid trainingId, Guid mandatorId, bool usersForAllMandators, BOTraining.NotificationType notificationType)
        {
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                // Dapper turns each property of the anonymous object into a parameter of the same
                // name and maps the result columns onto TrainerFeedbackData by name. ToList runs
                // inside the using block, before the connection is disposed.
                return conn.Query<TrainerFeedbackData>("sp_GetTrainingFeedbackStatusPerTrainer",
                    new
                    {
                        trainingId,
                        mandatorId,
                        usersForAllMandators,
                        notificationType
                    },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout).ToList();
            }
        }

        /// <summary>
        /// Looks up the trainer record that belongs to a user within a mandator. The scalar result
        /// is converted by CommonHelper.GetGuid.
        /// </summary>
        public static Guid GetInternalTrainer(int userId, Guid mandatorId)
        {
            var paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@mandatorId", mandatorId));
            paramList.Add(new SqlParameter("@userId", userId));
            var trainerId = Guid.Empty;
            using (var data = new DbAccess())
            {
                trainerId = CommonHelper.GetGuid(data.ExecuteScalar("sp_GetInternalTrainer", paramList));
            }
            return trainerId;
        }

        public static List<Guid> GetActiveTrainingsForTrainer(Guid trainerId, Guid mandatorId)
        {
            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                // Each row of the procedure is read as one Guid, the id of a training event.
                return conn.Query<Guid>("sp_GetActiveTrainingsForTrainer",
                    new
                    {
                        trainerId,
                        mandatorId
                    },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout).ToList();
            }
        }

        /// <summary>
        /// Only trainings returned for the user's own mandator are checked. Each event is loaded
        /// through InitPageData with the given user.
        /// </summary>
        public static void RemoveTrainerFromAllMSOnlineMeetings(Guid trainerId, AppUser user)
        {
            //get trainer teams meetings for mandator
            var activeTrainings = GetActiveTrainingsForTrainer(trainerId, user.MandantId);

            //loop through and fire graph api
            foreach (var trainingEventId in activeTrainings)
            {
                var trainingEvent = new TrainingEventModel() { Id = trainingEventId };
                trainingEvent.InitPageData(user);
                // Removal is attempted only when the loaded event still lists this trainer and is
                // a Teams event. The result of the call is ignored, so one failed meeting does not
                // stop the loop.
                if (trainingEvent.Trainers.Contains(trainerId))
                {
                    if (trainingEvent.IsMsTeams)
                    {
                        RemoveTrainerFromMSOnlineMeeting(trainerId, trainingEvent.ExternalLink, user.Mandator);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when TryRemovingTrainers does not throw. Any exception is logged and turned
        /// into false.
        /// </summary>
        private static bool RemoveTrainerFromMSOnlineMeeting(Guid trainerId, string externalLink, Mandator mandator)
        {
            try
            {
                // The list assigned here is replaced by the out argument and is not read
                // afterwards.
                List<Microsoft.Graph.MeetingParticipantInfo> participants = new List<Microsoft.Graph.MeetingParticipantInfo>();
                var msTeamsValidator = new MsTeamsTrainingValidator();
                msTeamsValidator.TryRemovingTrainers(mandator.VeldabexSettings.Features.MSTeams, externalLink, new[] { trainerId }, out participants);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("MS Teams meeting update failed while trying to remove trainer.", ex);
                return false;
            }
        }
        #endregion

        #region SyncExternalUsersAndTrainers methods

        /// <summary>
        /// Select users which are not trainers
        /// </summary>
        public static DataTable GetSelectedUsersNoTrainers(List<int> selection)
        {
            var paramList = new List<SqlParameter>
                {
                    DbUtil.Param("@user_ids", selection)
                };
            using (DbAccess data = new DbAccess())
            {
                DataSet results = data.GetDataSetRows("sp_GetSelectedUsersNoTrainers", paramList);
                return (results == null || results.Tables == null || results.Tables.Count == 0) ? null : results.Tables[0];
            }
        }

        #endregion SyncExternalUsersAndTrainers methods
    }
}
