using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object of the information exchange areas (data exchange) of the learner desktop.
    /// </summary>
    [ComVisible(true)]
    public class BODataExchangeAreas
    {
        /// <summary>
        /// True when the information exchange area is blocked for the user (the user may not open it).
        /// </summary>
        /// <param name="user_id">Id of the user</param>
        /// <param name="dataExchange_id">Id of the information exchange area</param>
        public static bool IsBlockedForUser(int user_id, Guid dataExchange_id)
        {
            return DbProcedures.IsBlockedForUser("sp_IsDataExchangeBlockedForUser", user_id, "@dataExchange_id", dataExchange_id, "area");
        }

        /// <summary>
        /// Counts the files of the information exchange areas open to the user.
        /// </summary>
        /// <param name="mandator_id">Id of the mandator</param>
        /// <param name="user_id">Id of the user</param>
        /// <param name="count">Receives the number of files</param>
        /// <param name="includeDownloaded">Also the files the user has already downloaded; false: only the new ones</param>
        /// <returns>The return value of the stored procedure (0: success)</returns>
        public static int GetFilesForUserCount(Guid mandator_id, int user_id, ref int count, bool includeDownloaded)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@includeDownloaded", SqlDbType.Bit) { Value = includeDownloaded },
                new SqlParameter("@count", SqlDbType.Int) { Direction = ParameterDirection.Output }
            };
            object value;
            int result = DbProcedures.ExecuteForOutput("sp_GetDataExchangeFilesForUserCount", spParams, "@count", "user " + user_id, out value);
            count = value == null ? 0 : Convert.ToInt32(value);
            return result;
        }
    }
}
