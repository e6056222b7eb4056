using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Exceptions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.StatusDeletion
{
    /// <summary>
    /// The data of one user status that is pre-deleted (handed to the archived user of its user),
    /// physically deleted or restored (handed back to its original user).
    /// These are the parameters of the status entry actions (see <see cref="ToParameters"/>).
    /// </summary>
    [ComVisible(true)]
    public class StatusContextData
    {
        /// <summary>
        /// Status of the pre-deletion or deletion lists: <see cref="StatusDeletionInfo.UserId"/> is the original user.
        /// </summary>
        public StatusContextData(StatusDeletionInfo status)
        {
            if (status == null)
                throw new ArgumentNullException("status");

            StatusId = status.StatusId;
            ItemId = status.ItemId;
            OriginalUserId = status.UserId;
            ArchivedUserId = status.ArchivedUserId ?? GetArchivedUserId(status.UserId);
            IsExternal = status.IsExternal;
            ItemType = status.ItemType;
            StartDate = status.StartDate;
            EndDate = status.EndDate;
            SessionId = status.SessionId == Guid.Empty ? (Guid?)null : status.SessionId;
            CertificateId = status.CertificateId;
            EducationTimeId = status.EducationTimeId;
            IsLatestStatusForSession = status.IsLatestStatusForSession ?? false;
        }

        /// <summary>
        /// Pre-deleted status to be restored: it belongs to the archived user <paramref name="fromUserId"/>;
        /// the original user is read from the database.
        /// </summary>
        public StatusContextData(Guid statusId, int fromUserId, Guid itemId, bool isExternal, ItemType itemType, DateTime startDate,
            Guid? sessionId, Guid? certificateId, Guid? educationTimeId, bool isLatestStatusForSession)
        {
            StatusId = statusId;
            ItemId = itemId;
            ArchivedUserId = fromUserId;
            OriginalUserId = GetOriginalUserId(fromUserId);
            IsExternal = isExternal;
            ItemType = itemType;
            StartDate = startDate;
            EndDate = null;
            SessionId = sessionId;
            CertificateId = certificateId;
            EducationTimeId = educationTimeId;
            IsLatestStatusForSession = isLatestStatusForSession;
        }

        public Guid StatusId { get; private set; }

        public Guid ItemId { get; private set; }

        /// <summary>The user the status was achieved by.</summary>
        public int OriginalUserId { get; private set; }

        /// <summary>The archived (anonymous) user of <see cref="OriginalUserId"/> that holds the pre-deleted status.</summary>
        public int ArchivedUserId { get; private set; }

        public bool IsExternal { get; private set; }

        public ItemType ItemType { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime? EndDate { get; private set; }

        public Guid? SessionId { get; private set; }

        public Guid? CertificateId { get; private set; }

        public Guid? EducationTimeId { get; private set; }

        public bool IsLatestStatusForSession { get; private set; }

        /// <summary>
        /// The SQL parameters of the entry actions: @user_id is the archived user, @originalUser_id the original user.
        /// </summary>
        public Dictionary<string, object> ToParameters()
        {
            return new Dictionary<string, object>
            {
                { "@status_id", StatusId },
                { "@item_id", ItemId },
                { "@user_id", ArchivedUserId },
                { "@originalUser_id", OriginalUserId },
                { "@startDate", StartDate },
                { "@endDate", EndDate },
                { "@session_id", SessionId },
                { "@certificate_id", CertificateId },
                { "@educationTime_id", EducationTimeId },
                { "@isLatestStatusForSession", IsLatestStatusForSession ? 1 : 0 }
            };
        }

        private static int GetArchivedUserId(int userId)
        {
            return GetUserId("sp_GetArchivedUserOfUser", "@user_id", userId);
        }

        private static int GetOriginalUserId(int archivedUserId)
        {
            return GetUserId("sp_GetOriginalUserOfArchivedUser", "@archivedUser_id", archivedUserId);
        }

        private static int GetUserId(string sp, string parameterName, int userId)
        {
            var parameters = new List<SqlParameter> { new SqlParameter(parameterName, SqlDbType.Int) { Value = userId } };
            using (var db = new DbAccess())
            {
                DataSet ds;
                int result = db.GetDataSetRows(out ds, sp, parameters);
                if (result != 0 || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 || ds.Tables[0].Rows[0][0] == DBNull.Value)
                    throw new DatabaseException(string.Format("No user found for user {0}.", userId), sp, result);
                return Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }
        }
    }
}
