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
    /// Corrections of users' item statuses by administrators.
    /// </summary>
    [ComVisible(true)]
    public class BOCorrections
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOCorrections));

        /// <summary>
        /// The user's current status entry of the item in the status history (id, status, ...); null if the user has none.
        /// </summary>
        public static DataRow GetUserItemHistoryStatus(Guid itemId, int userId)
        {
            const string sp = "sp_GetUserItemHistoryStatus";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };
            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK || dataSet == null || dataSet.Tables.Count == 0)
                {
                    log.WarnFormat("{0} returned {1} for item {2} and user {3}", sp, returnValue, itemId, userId);
                    return null;
                }
                DataTable table = dataSet.Tables[0];
                return table.Rows.Count > 0 ? table.Rows[0] : null;
            }
        }

        /// <summary>
        /// Removes the status entry <paramref name="statusId"/> (id of <see cref="GetUserItemHistoryStatus"/>); true if it was removed.
        /// </summary>
        public static bool RemoveUserItemStatus(Guid statusId)
        {
            const string sp = "sp_RemoveUserItemStatus";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = statusId }
            };
            using (var dbAccess = new DbAccess())
            {
                int returnValue = dbAccess.Execute(sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK)
                {
                    log.WarnFormat("{0} returned {1} for status {2}", sp, returnValue, statusId);
                    return false;
                }
                return true;
            }
        }
    }
}
