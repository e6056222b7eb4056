using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Business object of the information exchange areas (data exchange) of the learner desktop.
    /// </summary>
    [ComVisible(true)]
    public class BODataExchangeAreas
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BODataExchangeAreas));

        /// <summary>
        /// True when the information exchange area is blocked for the user (the user may not open it).
        /// </summary>
        /// <param name="user_id">Id of the user</param>
        /// <param name="dataExchange_id">Id of the information exchange area</param>
        public static bool IsBlockedForUser(int user_id, Guid dataExchange_id)
        {
            var spParams = new List<SqlParameter>
            {
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@dataExchange_id", dataExchange_id),
                new SqlParameter("@isBlocked", SqlDbType.Bit) { Direction = ParameterDirection.Output }
            };
            using (var dbAccess = new DbAccess())
            {
                int result = dbAccess.Execute("sp_IsDataExchangeBlockedForUser", spParams);
                if (result != 0)
                {
                    log.WarnFormat("sp_IsDataExchangeBlockedForUser returned {0} for user {1} and area {2}", result, user_id, dataExchange_id);
                    return true;
                }
                object isBlocked = spParams[2].Value;
                return isBlocked != null && isBlocked != DBNull.Value && Convert.ToBoolean(isBlocked);
            }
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
            using (var dbAccess = new DbAccess())
            {
                int result = dbAccess.Execute("sp_GetDataExchangeFilesForUserCount", spParams);
                if (result != 0)
                {
                    log.WarnFormat("sp_GetDataExchangeFilesForUserCount returned {0} for user {1}", result, user_id);
                    count = 0;
                    return result;
                }
                object value = spParams[3].Value;
                count = value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
                return result;
            }
        }
    }
}
