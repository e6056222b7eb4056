/*
 * Static data-access helpers for training event cost records. Each method builds a list of
 * SqlParameter objects, creates its own DbAccess, calls one stored procedure and closes the
 * connection in a finally block. The write methods (Save, Change and the three deletes) treat any
 * non-zero return code from Execute as failure and throw a DatabaseException that names the
 * procedure. The read methods return the first table of the result set, or null when there is
 * none. Two of the read methods also pass paging totals back through ref parameters. No state is
 * shared between calls, and cost types travel to the database as the integer value of the nested
 * enum.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// ComVisible(true) makes this public class visible to COM clients as well as .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class BOTrainingEventCosts
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);       

        /// <summary>
        /// enumerated type with different types for training event costs
        /// </summary>
        public enum TrainingEventCostType
        {
            General_Trainer = 1,
            General_Room_and_technics = 2,
            /// <summary>
            /// Declared among the general types but numbered 22, after the travel types; only the
            /// numeric value matters, so new members must not reuse 22.
            /// </summary>
            General_Room_Costs = 22,
            General_Conference = 3,
            General_Exam = 4,
            General_Cancelation = 5,
            General_Others = 6,
            General_Costs = 7, // Allgemeine Kosten - Webkonfigurierbar
            Full_Expenses = 10, // Full Expenses
            Full_Travel = 11, // Travel - FIXED!
            Seminar = 12, // Seminar
            Cancelation = 13, // Cancelation
            Conference_User_1 = 14, // Conference - User Specified 1
            Conference_User_2 = 15, // Conference - User Specified 2
            Partial_Expenses = 16, // Partial Expenses
            Partial_Travel = 17, // Partial Travel
            NoTax_Travel = 18,  // No Tax Travel
            Travel_KM_count = 19,  // NoTax Travel - KM-count
            Travel_Price_Per_KM = 20,  // NoTax Travel - Price per KM
            Travel_Others = 21,  // NoTax Travel - others
        }

        /// <summary>
        /// Saves a training event cost record
        /// </summary>
        /// <param name="trainingEventId">training event id</param>
        /// <param name="userId">user id</param>
        /// <param name="trainingEventCostType">training event cost type</param>
        /// <param name="amount">amount of money</param>
        public static void Save(Guid trainingEventId, int? userId, BOTrainingEventCosts.TrainingEventCostType trainingEventCostType, decimal amount)
        {
            // Save, DeleteTrainingEventCostPhysical and the read for one event all address costs
            // by training event, optional user and cost type; this triple is how a record is found
            // again without its own id.
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@trainingEvent_id", trainingEventId));
            // A null userId boxes to a null Value, which ADO.NET sends as an unsupplied parameter
            // rather than SQL NULL, so the procedure's default for @user_id applies.
            paramList.Add(new SqlParameter("@user_id", userId));
            paramList.Add(new SqlParameter("@trainingEventCostType_id", (int)trainingEventCostType));
            paramList.Add(new SqlParameter("@amount", amount));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                // Execute's integer result is read as a status code, where 0 means success and
                // anything else becomes a DatabaseException carrying that code.
                int ret = dbAccessObj.Execute("sp_SaveTrainingEventCost", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_SaveTrainingEventCost", ret);
                }
            }
            finally
            {
                // Closing in finally releases the connection even when Execute throws or a
                // non-zero code raises DatabaseException.
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Changes a training event cost record
        /// </summary>
        /// <param name="id">training event cost id</param>
        /// <param name="amount">amount of money</param>
        public static void Change(Guid id, decimal amount)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            // Unlike Save, the record is addressed by its own cost id, and only the amount is
            // updated.
            paramList.Add(new SqlParameter("@id", id));
            paramList.Add(new SqlParameter("@amount", amount));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                int ret = dbAccessObj.Execute("sp_ChangeTrainingEventCostById", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_ChangeTrainingEventCostById", ret);
                }
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Deletes a training event cost record
        /// </summary>
        /// <param name="trainingEventId">training event id</param>
        /// <param name="userId">user id</param>
        /// <param name="trainingEventCostType">training event cost type</param>
        public static void DeleteTrainingEventCostPhysical(Guid trainingEventId, int? userId, BOTrainingEventCosts.TrainingEventCostType trainingEventCostType)
        {
            // Identifies the row by the same event, user and cost type triple that Save uses, so a
            // cost saved with a given triple can be removed with the same three values.
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@trainingEvent_id", trainingEventId));
            paramList.Add(new SqlParameter("@user_id", userId));
            paramList.Add(new SqlParameter("@trainingEventCostType_id", (int)trainingEventCostType));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                int ret = dbAccessObj.Execute("sp_DeleteTrainingEventCostPhysical", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_DeleteTrainingEventCostPhysical", ret);
                }
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Deletes a training event cost record
        /// </summary>
        /// <param name="id">training event cost id</param>
        public static void DeleteTrainingEventCostByIdPhysical(Guid id)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@id", id));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                int ret = dbAccessObj.Execute("sp_DeleteTrainingEventCostByIdPhysical", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_DeleteTrainingEventCostByIdPhysical", ret);
                }
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Deletes training event cost records for all participants of a training event
        /// </summary>
        /// <param name="trainingEventId">training event id</param>
        public static void DeleteTrainingEventCostForTrainingEventPhysical(Guid trainingEventId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();

            // Only the event id is sent, so the procedure removes every cost row of the event
            // regardless of user or type.
            paramList.Add(new SqlParameter("@trainingEvent_id", trainingEventId));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                int ret = dbAccessObj.Execute("sp_DeleteTrainingEventCostForTrainingEventPhysical", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_DeleteTrainingEventCostForTrainingEventPhysical", ret);
                }
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Gets a datatable with costs of a training event
        /// </summary>
        /// <param name="trainingEventId">training event id</param>
        /// <returns>DataTable with the training event costs or null if not found</returns>
        public static DataTable Select(Guid trainingEventId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@trainingEvent_id", trainingEventId));
            DbAccess dbAccessObj = new DbAccess();
            try
            {
                DataSet resultData;
                // Unlike GetDepartmentsWithBudget and GetTrainingCosts, this read checks the
                // return code and throws on any non-zero value before looking at the data.
                int ret = dbAccessObj.GetDataSetRows(out resultData, "sp_GetTrainingEventCosts", paramList);
                if (ret != 0)
                {
                    throw new DatabaseException("sp_GetTrainingEventCosts", ret);
                }
                // Null is returned only when the procedure produced no result set at all; a result
                // set with zero rows is returned as an empty DataTable.
                if (resultData.Tables.Count == 0)
                {
                    return null;
                }
                else
                {
                    return resultData.Tables[0];
                }
            }
            finally
            {
                if (dbAccessObj != null)
                {
                    dbAccessObj.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Gets a datatable with Departments with Team Budgets
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        public static DataTable GetDepartmentsWithBudget(Guid mandatorId, int? year, int sortOrder, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@mandator_id", mandatorId));
            paramList.Add(new SqlParameter("@sortOrder", sortOrder));
            paramList.Add(new SqlParameter("@cursorPos", cursorPos));
            // Both a missing value and -1 are sent as DBNull.Value; for example maxRecords 25
            // sends 25, while null or -1 sends DBNull.
            paramList.Add(new SqlParameter("@recordsPerPage", (!maxRecords.HasValue || maxRecords == -1) ? DBNull.Value : (object)maxRecords));
            paramList.Add(new SqlParameter("@year", year));
            // InputOutput means the caller's current count is sent in and the procedure's value is
            // read back after execution.
            var recordOut = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            recordOut.Direction = ParameterDirection.InputOutput;
            paramList.Add(recordOut);
            DbAccess dbAccessObj = new DbAccess();
            try
            {
                DataSet resultData;
                // The return value of GetDataSetRows is ignored here, so a failing status does not
                // throw; the method relies on the output parameter and the data set instead.
                dbAccessObj.GetDataSetRows(out resultData, "sp_GetDepartmentsWithBudget", paramList);
                // A DBNull output is mapped to -1. Otherwise the value is unboxed with an int
                // cast; for example an output of 140 sets maxRecordsInDatabase to 140.
                if (!DBNull.Value.Equals(recordOut.Value))
                    maxRecordsInDatabase = (int)recordOut.Value;
                else
                    maxRecordsInDatabase = -1;

                // Each level is checked for null because no status check precedes it; null is
                // returned when there is no result table.
                if (resultData != null && resultData.Tables != null && resultData.Tables.Count > 0)
                {
                    return resultData.Tables[0];
                }
                return null;
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }

        /// <summary>
        /// Gets a datatable with costs
        /// </summary>        
        public static DataTable GetTrainingCosts(int currentUserId, Guid mandatorId, List<Guid> orgUnitIds, bool includeOnlyOULeafManagers, List<int> targetGroupIds, DateTime? startDate, DateTime? endDate, int cursorPos, int? recordsPerPage, ref int recordsInDatabase, ref int costSummary)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // The type is fixed as SqlDbType.Int and Value is set separately, rather than relying
            // on the type being inferred from the value as the other parameters do.
            paramList.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId });
            paramList.Add(new SqlParameter("@mandator_id", mandatorId));
            paramList.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            paramList.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            
            // Dates are added only when supplied, so an omitted bound leaves the procedure's own
            // default for that parameter in effect.
            if (startDate.HasValue)
            {
                paramList.Add(new SqlParameter("@startDate", startDate.Value));
            }

            if (endDate.HasValue)
            {
                paramList.Add(new SqlParameter("@endDate", endDate.Value));
            }

            paramList.Add(new SqlParameter("@cursorPos", cursorPos));
            // When recordsPerPage is null, the parameter is left out entirely instead of being
            // sent as DBNull.
            if (recordsPerPage.HasValue)
            {
                paramList.Add(new SqlParameter("@recordsPerPage", recordsPerPage));
            }
            // Sent last, but SqlParameter names, not list order, bind values to the procedure's
            // parameters.
            paramList.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            DbAccess dbAccessObj = new DbAccess();
            try
            {
                DataSet resultData;
                // The status returned by GetDataSetRows is not checked, so failures surface only
                // as a missing or empty result.
                dbAccessObj.GetDataSetRows(out resultData, "sp_GetTrainingCosts", paramList);
                if (resultData != null && resultData.Tables != null && resultData.Tables.Count > 0)
                {
                    // Both totals are read from the first row's recordsInDatabase and costSummary
                    // columns, with 0 passed as the fallback to GetInt. When the table has no
                    // rows, both ref values keep whatever the caller passed in.
                    if (resultData.Tables[0].Rows.Count > 0)
                    {
                        recordsInDatabase = CommonHelper.GetInt(resultData.Tables[0].Rows[0]["recordsInDatabase"], 0);
                        costSummary = CommonHelper.GetInt(resultData.Tables[0].Rows[0]["costSummary"], 0);
                    }

                    // The whole first table is returned, including the total columns on each row;
                    // an empty table is returned rather than null.
                    return resultData.Tables[0];
                }
                return null;
            }
            finally
            {
                dbAccessObj.CloseConnection();
            }
        }
    }
}
