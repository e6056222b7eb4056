using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Credit points (education time, in minutes) that users score with items, and the requalification rules that say when an item
    /// may be scored again.
    /// </summary>
    [ComVisible(true)]
    public class BOCreditPoints
    {
        /// <summary>
        /// How the period after which an item's education time can be scored again is counted (column requalificationPeriodType).
        /// </summary>
        public enum RequalificationType
        {
            /// <summary>a span of months after the last score (column newCreditPointsSpanMonths)</summary>
            SpanMonths = 0,
            /// <summary>once per calendar year</summary>
            Yearly = 1
        }

        /// <summary>
        /// The education time (minutes) the user would score now with the item; 0 if the user can't score it (yet), e.g. because
        /// the requalification period since the last score hasn't passed.
        /// </summary>
        public static int CanUserScoreItem(Guid itemId, int userId)
        {
            const string sp = "sp_CanUserScoreItem";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId }
            };
            using (var dbAccess = new DbAccess())
            {
                object result = dbAccess.ExecuteScalar(sp, parms);
                return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// The credit points the user scored from <paramref name="from"/> (inclusive) to <paramref name="to"/> (exclusive) with the items
        /// of the qualification (item_id, titleForLearners, educationTime, isExternal, startDate, endDate, ...).
        /// </summary>
        /// <param name="qualificationId">the qualification; null or <see cref="Guid.Empty"/>: all items</param>
        /// <param name="includeUnconfirmed">true: also entries that are not confirmed yet</param>
        public static DataTable GetUsersCreditPoints(int userId, DateTime from, DateTime to, Guid? qualificationId, bool includeUnconfirmed)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@from", SqlDbType.DateTime) { Value = from },
                new SqlParameter("@to", SqlDbType.DateTime) { Value = to },
                new SqlParameter("@qualification_id", SqlDbType.UniqueIdentifier)
                {
                    Value = qualificationId == null || qualificationId.Value == Guid.Empty ? (object)DBNull.Value : qualificationId.Value
                },
                new SqlParameter("@includeUnconfirmed", SqlDbType.Bit) { Value = includeUnconfirmed }
            };
            return DbProcedures.GetTable("sp_GetUsersCreditPoints", parms);
        }

        /// <summary>
        /// The requalification state of the item for the user (requalificationPeriodType, newcreditPointsSpanMonths, mainVersion,
        /// readyForNewScoreDate, lastScoreDate, educationTime, hasOnlyModuleScoring, canRescore); null if there is none.
        /// </summary>
        /// <param name="version">version of the item; null: the current version</param>
        public static DataRow GetUserItemRequalificationInfo(int userId, Guid itemId, int? version)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
                new SqlParameter("@version", SqlDbType.Int) { Value = (object)version ?? DBNull.Value }
            };
            DataTable table = DbProcedures.GetTable("sp_GetUserItemRequalificationInfo", parms);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }
    }
}
