using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Corrections of users' item statuses by administrators.
    /// </summary>
    [ComVisible(true)]
    public class BOCorrections
    {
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
            DataTable table = DbProcedures.GetTable(sp, parms, string.Format("item {0} and user {1}", itemId, userId));
            return table.Rows.Count > 0 ? table.Rows[0] : null;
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
            return DbProcedures.TryExecute(sp, parms, "status " + statusId);
        }
    }
}
