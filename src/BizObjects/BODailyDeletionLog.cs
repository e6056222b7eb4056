/*
 * Records the outcome of a pre-deletion or deletion run in a daily log through two stored
 * procedures. One inserts an entry and hands back its id, and the other appends text to an
 * existing entry. The id from the save call is the key the update call needs, so a run is saved
 * first and its entry extended afterwards. The save path reports a failure by logging it and
 * returning null, while the update path throws DatabaseException on a nonzero return value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Exceptions;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Daily log of the status (pre-)deletion runs (tblCleanUpDailyLog).
    /// </summary>
    [ComVisible(true)]
    public class BODailyDeletionLog
    {
        /// <summary>
        /// Used only by the save path, which logs a failed procedure call instead of throwing.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BODailyDeletionLog));

        /// <summary>
        /// Type of the run (tblCleanUpDailyLog.type).
        /// </summary>
        public enum DeletionType
        {
            PreDeletion = 0,
            Deletion = 1
        }

        /// <summary>
        /// Writes the log entry of a run.
        /// </summary>
        /// <returns>id of the new log entry, null if it could not be written</returns>
        public static int? SavePreDeletionDailyLog(Guid mandatorId, DeletionType deletionType, DateTime deleteStart, DateTime deleteEnd, int countDeleted, string message, int result)
        {
            const string sp = "sp_SavePreDeletionDailyLog";
            // A null message is sent as DBNull, so the column gets NULL rather than an empty
            // string.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@type", SqlDbType.Int) { Value = (int)deletionType },
                new SqlParameter("@deleteStart", SqlDbType.DateTime) { Value = deleteStart },
                new SqlParameter("@deleteEnd", SqlDbType.DateTime) { Value = deleteEnd },
                new SqlParameter("@countDeleted", SqlDbType.Int) { Value = countDeleted },
                new SqlParameter("@message", SqlDbType.NVarChar) { Value = (object)message ?? DBNull.Value },
                new SqlParameter("@result", SqlDbType.Int) { Value = result }
            };

            using (var db = new DbAccess())
            {
                DataSet ds;
                // A return value of 0 means success; anything else is treated as failure before
                // the data set is read.
                int returnValue = db.GetDataSetRows(out ds, sp, parameters);
                if (returnValue != 0)
                {
                    log.ErrorFormat("{0} failed with return value {1}", sp, returnValue);
                    return null;
                }
                // An empty result yields null instead of an exception, as does a missing table, a
                // missing row or a NULL first column.
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0][0] == DBNull.Value)
                    return null;
                // The first column of the first row holds the new id; Convert.ToInt32 accepts any
                // numeric column type, not only int.
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
        }

        /// <summary>
        /// Appends <paramref name="message"/> to the message of the log entry.
        /// </summary>
        public static void UpdatePreDeletionDailyLog(int dailyLogId, string message)
        {
            const string sp = "sp_UpdatePreDeletionDailyLog";
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@dailyLog_id", SqlDbType.Int) { Value = dailyLogId },
                new SqlParameter("@message", SqlDbType.NVarChar) { Value = (object)message ?? DBNull.Value }
            };

            using (var db = new DbAccess())
            {
                int returnValue = db.Execute(sp, parameters);
                // Unlike the save path, a failed update is thrown to the caller rather than logged
                // and swallowed.
                if (returnValue != 0)
                    throw new DatabaseException(sp, returnValue);
            }
        }
    }
}
