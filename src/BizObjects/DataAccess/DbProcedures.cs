using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Calls of stored procedures that the business objects share: with <see cref="DbAccess"/>, checking the return value of the
    /// procedure, or with Dapper.
    /// </summary>
    [ComVisible(true)]
    public static class DbProcedures
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbProcedures));

        /// <summary>
        /// Executes the stored procedure <paramref name="sp"/>.
        /// </summary>
        /// <exception cref="DatabaseException">The procedure returned an error code</exception>
        public static void Execute(string sp, List<SqlParameter> parms)
        {
            using (var dbAccess = new DbAccess())
            {
                int returnValue = dbAccess.Execute(sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(sp, returnValue);
                }
            }
        }

        /// <summary>
        /// Executes the stored procedure <paramref name="sp"/>; false if it returns an error code (logged as a warning:
        /// "[sp] returned [code] for [<paramref name="calledFor"/>]").
        /// </summary>
        public static bool TryExecute(string sp, List<SqlParameter> parms, string calledFor)
        {
            using (var dbAccess = new DbAccess())
            {
                return Execute(dbAccess, sp, parms, calledFor) == (int)SP_RETURN_VALUE.OK;
            }
        }

        /// <summary>
        /// Executes the stored procedure <paramref name="sp"/> and reads its output parameter <paramref name="outputName"/> into
        /// <paramref name="output"/> (null for DBNull). If the procedure returns an error code, <paramref name="output"/> is null
        /// and the error code is logged as a warning (as <see cref="TryExecute"/> does).
        /// </summary>
        /// <returns>The return value of the procedure (0: success)</returns>
        public static int ExecuteForOutput(string sp, List<SqlParameter> parms, string outputName, string calledFor, out object output)
        {
            using (var dbAccess = new DbAccess())
            {
                int returnValue = Execute(dbAccess, sp, parms, calledFor);
                output = returnValue == (int)SP_RETURN_VALUE.OK ? dbAccess.GetOutParam(outputName) : null;
                if (output == DBNull.Value)
                {
                    output = null;
                }
                return returnValue;
            }
        }

        /// <summary>
        /// True when the stored procedure <paramref name="sp"/> (parameters @user_id, <paramref name="areaIdParameter"/> and the output
        /// @isBlocked) finds the area <paramref name="areaId"/> blocked for the user; also when it returns an error code (logged as a warning).
        /// </summary>
        /// <param name="areaName">What the area is called in the log, e.g. "forum"</param>
        public static bool IsBlockedForUser(string sp, int userId, string areaIdParameter, Guid areaId, string areaName)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", userId),
                new SqlParameter(areaIdParameter, areaId),
                new SqlParameter("@isBlocked", SqlDbType.Bit) { Direction = ParameterDirection.Output }
            };
            object isBlocked;
            int result = ExecuteForOutput(sp, parms, "@isBlocked", string.Format("user {0} and {1} {2}", userId, areaName, areaId), out isBlocked);
            return result != 0 || (isBlocked != null && Convert.ToBoolean(isBlocked));
        }

        /// <summary>
        /// The first table the stored procedure <paramref name="sp"/> returns; an empty table if it returns none or returns
        /// an error code (logged as a warning: "[sp] returned [code]", followed by " for [<paramref name="calledFor"/>]" if it is given).
        /// </summary>
        public static DataTable GetTable(string sp, List<SqlParameter> parms, string calledFor = null)
        {
            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK || dataSet == null || dataSet.Tables.Count == 0)
                {
                    if (calledFor == null)
                    {
                        log.WarnFormat("{0} returned {1}", sp, returnValue);
                    }
                    else
                    {
                        log.WarnFormat("{0} returned {1} for {2}", sp, returnValue, calledFor);
                    }
                    return new DataTable();
                }
                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// The first row the stored procedure <paramref name="sp"/> returns; null if it returns none.
        /// </summary>
        /// <exception cref="DatabaseException">The procedure returned an error code</exception>
        public static DataRow GetFirstRow(string sp, List<SqlParameter> parms)
        {
            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK)
                {
                    throw new DatabaseException(sp, returnValue);
                }
                return dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 ? dataSet.Tables[0].Rows[0] : null;
            }
        }

        /// <summary>
        /// The first <typeparamref name="T"/> row the stored procedure <paramref name="sp"/> returns (default if none) and, in
        /// <paramref name="item"/>, the first row of its second result: the item data (null if there is none).
        /// </summary>
        public static T QueryWithItem<T>(string sp, object parameters, out Item item)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                using (var results = connection.QueryMultiple(sp, parameters,
                           commandType: CommandType.StoredProcedure,
                           commandTimeout: Database.CommandTimeout))
                {
                    T value = results.ReadFirstOrDefault<T>();
                    item = results.IsConsumed ? null : results.ReadFirstOrDefault<Item>();
                    return value;
                }
            }
        }

        private static int Execute(DbAccess dbAccess, string sp, List<SqlParameter> parms, string calledFor)
        {
            int returnValue = dbAccess.Execute(sp, parms);
            if (returnValue != (int)SP_RETURN_VALUE.OK)
            {
                log.WarnFormat("{0} returned {1} for {2}", sp, returnValue, calledFor);
            }
            return returnValue;
        }
    }
}
