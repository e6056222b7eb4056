using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.DataAccess;
using Veldabex.BizObjects.Exceptions;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Summary description for BOBudget.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOBudget
    {
        /// <summary>
        /// The logger is named after the declaring type, which reflection resolves, so this line
        /// works unchanged in any class.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Save user budget. The budget represents the maximum value of courses the user can buy a year.
        /// </summary>
        /// <param name="userId">User id for which the budget should be saved.</param>
        /// <param name="year">The year for which the budget should be saved.</param>
        /// <param name="amount">The value of the budget.</param>
        public static void SaveUserBudget(int userId, int year, decimal? amount)
        {
            // A null amount is still sent as @amount with a NULL value, so the procedure always
            // receives the parameter and can store a budget of NULL.
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@user_id", userId));
            spParams.Add(new SqlParameter("@year", year));
            if (amount.HasValue)
            {
                spParams.Add(new SqlParameter("@amount", amount));
            }
            else
            {
                // A SqlParameter whose Value is null is not sent at all. DBNull.Value is what
                // makes the database receive an explicit NULL.
                spParams.Add(new SqlParameter("@amount", DBNull.Value));
            }

            DbAccess db = new DbAccess();

            try
            {
                // Only a return value of 0 counts as success. Any other value becomes a
                // DatabaseException that carries the procedure name and the code.
                int iRet = db.Execute("sp_SaveUserBudget", spParams);
                if (iRet != 0)
                {
                    throw new DatabaseException("sp_SaveUserBudget", iRet);
                }
            }
            finally
            {
                // The connection is closed on both the success path and the exception path.
                db.CloseConnection();
            }
        }


        /// <summary>
        /// Get the budgets of a user
        /// </summary>
        /// <param name="userId">User id</param>
        /// <returns>DataTable</returns>
        public static DataTable SelectUserBudget(int userId)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            SqlParameter param = new SqlParameter("@user_id", SqlDbType.Int);
            param.Value = userId;
            spParams.Add(param);

            DbAccess db = new DbAccess();
            try
            {
                DataSet ds = null;
                // ds is read only after the return code is OK. On any other code the exception
                // leaves the method before the data set is touched.
                int ret = db.GetDataSetRows(out ds, "sp_GetUserBudget", spParams);
                if (ret != (int)Veldabex.DataAccess.SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException("sp_GetUserBudget", ret);
                }
                // If the call yields no result set, the method returns null rather than an empty
                // table. Callers must check for null as well as for zero rows.
                if (ds.Tables.Count == 0)
                    return null;
                // Only the first result set is returned, and any further tables are dropped.
                return ds.Tables[0];
            }
            finally
            {
                if (db != null)
                        db.CloseConnection();
            }
        }


        /// <summary>
        /// Save department budget.
        /// </summary>
        /// <param name="mandator_id">Mandator id.</param>
        /// <param name="department">The name of the department.</param>
        /// <param name="year">The year for which the budget should be saved.</param>
        /// <param name="amount">The value of the budget.</param>
        public static void SaveDepartmentBudget(Guid mandator_id, string department, int year, decimal? amount)
        {
            // The budget is identified by mandator, department name and year. @amount gets the
            // same NULL handling as in SaveUserBudget.
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@department", department));
            spParams.Add(new SqlParameter("@year", year));
            if (amount.HasValue)
            {
                spParams.Add(new SqlParameter("@amount", amount));
            }
            else
            {
                spParams.Add(new SqlParameter("@amount", DBNull.Value));
            }

            DbAccess db = new DbAccess();

            try
            {
                int iRet = db.Execute("sp_SaveDepartmentBudget", spParams);
                if (iRet != 0)
                {
                    throw new DatabaseException("sp_SaveDepartmentBudget", iRet);
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }


        /// <summary>
        /// Get the budgets of a department
        /// </summary>
        /// <param name="mandator_id">Mandator id.</param>
        /// <param name="department">The name of the department.</param>
        /// <returns>DataTable</returns>
        public static DataTable SelectDepartmentBudget(Guid mandator_id, string department)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@department", department));

            DbAccess db = new DbAccess();
            try
            {
                DataSet ds = null;
                int ret = db.GetDataSetRows(out ds, "sp_GetDepartmentBudget", spParams);
                if (ret != (int)Veldabex.DataAccess.SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException("sp_GetDepartmentBudget", ret);
                }
                if (ds.Tables.Count == 0)
                    return null;
                return ds.Tables[0];
            }
            finally
            {
                if (db != null)
                    db.CloseConnection();
            }
        }


        /// <summary>
        /// Get all years in which department budgets are present
        /// </summary>
        /// <param name="mandator_id">Mandator id.</param>
        /// <returns></returns>
        public static DataTable SelectYearsWithDepartmentBudget(Guid mandator_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@mandator_id", mandator_id));

            DbAccess db = new DbAccess();
            try
            {
                DataSet ds = null;
                int ret = db.GetDataSetRows(out ds, "sp_GetYearsWithDepartmentBudget", spParams);
                if (ret != (int)Veldabex.DataAccess.SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException("sp_GetYearsWithDepartmentBudget", ret);
                }
                if (ds.Tables.Count == 0)
                    return null;
                return ds.Tables[0];
            }
            finally
            {
                if (db != null)
                    db.CloseConnection();
            }
        }

        /// <summary>
        /// Get all completed trainings
        /// </summary>
        /// <param name="userId">Id van gebruiker</param>
        /// <param name="dateRangeStart">Periode van</param>
        /// <param name="dateRangeEnd">Periode tot en met</param>
        /// <returns>DataTable met gegevens over voldane trainingen</returns>
        public static DataTable GetUserBudget(int userId, DateTime? dateRangeStart, DateTime? dateRangeEnd)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@user_id", userId));
            spParams.Add(new SqlParameter("@dateRange_start", dateRangeStart));
            spParams.Add(new SqlParameter("@dateRange_end", dateRangeEnd));

            DbAccess db = new DbAccess();
            try
            {
                DataSet ds = null;
                // The data comes from sp_StatsGetTrainingCostForUser for the given user and
                // period, whatever the method name suggests.
                int iRet = db.GetDataSetRows(out ds, "sp_StatsGetTrainingCostForUser", spParams);
                if (iRet != (int)Veldabex.DataAccess.SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException("sp_StatsGetTrainingCostForUser", iRet);
                }
                if (ds.Tables.Count == 0)
                    return null;
                return ds.Tables[0];
            }
            finally
            {
                if (db != null)
                    db.CloseConnection();
            }
        }

    }
}
