/*
 * Creates, changes, physically deletes and reads seminar records through stored procedures, all as
 * static calls with no shared state. Each method builds its SqlParameter list, opens a DbAccess,
 * runs one procedure and closes the connection in a finally block, so the connection is released
 * even when the call throws. The two reads check the procedure's result code and raise a
 * DatabaseException on anything but zero. The paged read also returns the total record count
 * through a ref argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Veldabex.DataAccess;
using Veldabex.BizObjects.Exceptions;

namespace Veldabex.BizObjects.Talnonia
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOTalnoniaSeminars
    {

        /// <summary>
        /// create new modul
        /// </summary>
        /// <param name="title">title of new modul</param>
        /// <param name="description">description of the new modul</param>
        /// <returns>returns the id of the new record</returns>
        public static int New(string title, string description, AppUser user)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // The mandator comes from the user, so a seminar is created in the caller's own
            // mandator.
            parameterList.Add(new SqlParameter("@mandator_id", user.MandantId));
            parameterList.Add(new SqlParameter("@title", title));
            parameterList.Add(new SqlParameter("@description", description));
            // The user id is typed explicitly as Int rather than inferred from the value.
            parameterList.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = user.UserId });

            DbAccess dbAccess = null;

            try
            {
                // Created inside the try, so the null check in finally also covers a constructor
                // that throws.
                dbAccess = new DbAccess();
                // Returns whatever DbAccess.Execute yields for the procedure, with no result-code
                // check here.
                return dbAccess.Execute("sp_CreateTalnoniaSeminar", parameterList);
            }
            finally
            {
                if (dbAccess != null) dbAccess.CloseConnection();
            }
        }


        public static int Update(Guid talnoniaModule_id, string title, string description, int currentUserId)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            // Only the seminar id and no mandator is passed, so the record is found by id alone.
            parameterList.Add(new SqlParameter("@id", talnoniaModule_id));
            parameterList.Add(new SqlParameter("@title", title));
            parameterList.Add(new SqlParameter("@description", description));
            parameterList.Add(new SqlParameter("@current_user_id", System.Data.SqlDbType.Int) { Value = currentUserId });

            DbAccess dbAccess = null;

            try
            {
                dbAccess = new DbAccess();
                return dbAccess.Execute("sp_ChangeTalnoniaSeminar", parameterList);
            }
            finally
            {
                if (dbAccess != null) dbAccess.CloseConnection();
            }
        }
        

        public static int DeleteTalnoniaModulePhysical(Guid talnoniaModule_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@id", talnoniaModule_id));
            

            DbAccess dbAccess = null;

            try
            {
                dbAccess = new DbAccess();
                // Removes the record by id through the physical-delete procedure; the result is
                // passed back unchecked.
                return dbAccess.Execute("sp_DeleteTalnoniaModulePhysical", parameterList);
            }
            finally
            {
                if (dbAccess != null) dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// select all seminars
        /// </summary>
        /// <param name="mandatorId">mandator id</param>
        /// <param name="ascending">sorting. true = ascending, false = descending</param>
        /// <param name="maxRecords">maximum number of records that should be returned. -1 means all.</param>
        /// <returns>data table with entries of module.</returns>
        public static DataTable Select(Guid mandatorId, bool ascending, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
           
            List<SqlParameter> parameterList = new List<SqlParameter>();
            SqlParameter parameter = new SqlParameter(
                       "@sortOrder", System.Data.SqlDbType.Int);
            // 0 sorts ascending, 1 descending.
            parameter.Value = ascending ? 0 : 1;
            parameterList.Add(parameter);

            parameter = new SqlParameter(
                        "@cursorPos", System.Data.SqlDbType.Int);
            // -1 means start at the first record, which the procedure numbers from 1; any other
            // value, including 0, is passed on unchanged.
            parameter.Value = (cursorPos != -1) ? cursorPos : 1; //First element is 1
            parameterList.Add(parameter);

            parameter = new SqlParameter(
                     "@recordsPerPage", System.Data.SqlDbType.Int);
            // Null or -1 leaves the page-size value unset, so maxRecords 20 sends 20 while -1
            // sends no value.
            if (maxRecords.HasValue && maxRecords != -1)
            {              
                parameter.Value = maxRecords;
            }
            parameterList.Add(parameter);

            SqlParameter returnParam = new SqlParameter(
                    "@recordsInDatabase", System.Data.SqlDbType.Int);
            // The caller's value is put on the output parameter, and after the call the
            // parameter's value is read back into the same ref argument.
            returnParam.Value = maxRecordsInDatabase;
            returnParam.Direction = ParameterDirection.Output;
            parameterList.Add(returnParam);



            parameterList.Add(new SqlParameter("@mandator_id", mandatorId));
            // Created before the try, so a failing constructor never reaches the finally.
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dataSet;
                int result = dbAccess.GetDataSetRows(out dataSet, "sp_GetTalnoniaSeminars", parameterList);

                // Any non-zero code from the procedure is raised as a DatabaseException naming the
                // procedure.
                if (result != 0)
                {
                    throw new DatabaseException("sp_GetTalnoniaSeminars", result);
                }

                // The procedure must fill this output, since a DBNull value gives an empty string
                // that Int32.Parse rejects.
                maxRecordsInDatabase = Int32.Parse(returnParam.Value.ToString());
              
                // The first table is returned without a table-count check, unlike the
                // single-record Select.
                return dataSet.Tables[0];
            }
            finally
            {
                if (dbAccess != null) dbAccess.CloseConnection();
            }
        }

        public static DataRow Select(Guid talnoniaModule_id)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@id", talnoniaModule_id));
            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet dataSet;
                int result = dbAccess.GetDataSetRows(out dataSet, "sp_GetTalnoniaSeminar", parameterList);

                if (result != 0)
                {
                    throw new DatabaseException("sp_GetTalnoniaSeminar", result);
                }

                // A missing table and an empty table both give null, so callers test for null
                // rather than catch an exception.
                if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count < 1)
                {
                    return null;
                }

                // Only the first row is returned if the procedure yields several.
                return dataSet.Tables[0].Rows[0];
            }
            finally
            {
                if (dbAccess != null) dbAccess.CloseConnection();
            }

        }

        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(typeof(BOTalnoniaSeminars));
    }
}
