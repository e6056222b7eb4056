using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// Column names of the user rows (<see cref="Select"/>, <see cref="SelectByID"/>).
        /// </summary>
        public static class Columns
        {
            public const string InstanceLink = "instanceLink";
        }

        /// <summary>
        /// All data of a user, deleted users included (sp_GetUser); null if there is no such user.
        /// </summary>
        public static DataRow Select(int userId)
        {
            return DbProcedures.GetFirstRow("sp_GetUser", new List<SqlParameter> { new SqlParameter("@user_id", SqlDbType.Int) { Value = userId } });
        }

        /// <summary>
        /// Name, login and mandator of a user that is not deleted (sp_GetUserByID); null if there is no such user.
        /// </summary>
        public static DataRow SelectByID(int userId)
        {
            return DbProcedures.GetFirstRow("sp_GetUserByID", new List<SqlParameter> { new SqlParameter("@user_id", SqlDbType.Int) { Value = userId } });
        }

        /// <summary>
        /// The user row of a trainer, as it is now (its virtual class room id changes when an event is saved).
        /// </summary>
        public static DataRow SelectUser_FillTableCache(Guid trainerId)
        {
            return DbProcedures.GetFirstRow("sp_GetUserOfTrainer", new List<SqlParameter> { new SqlParameter("@trainer_id", SqlDbType.UniqueIdentifier) { Value = trainerId } });
        }

        /// <summary>
        /// "firstname lastname" of a user of the mandator; null if there is no such user.
        /// </summary>
        public static string GetUserName(int userId, Guid mandatorId)
        {
            DataRow row = SelectByID(userId);
            if (row == null || !mandatorId.Equals(row["mandator_id"] as Guid? ?? Guid.Empty))
                return null;
            return (row["firstname"] + " " + row["lastname"]).Trim();
        }

        /// <summary>
        /// The user whose external id (e.g. the Azure object id) is <paramref name="externalId"/>.
        /// </summary>
        public static int? GetUserIdByExternalId(Guid? externalId)
        {
            if (!externalId.HasValue)
                return null;
            return GetUserId("sp_GetUserIdByExternalId", new List<SqlParameter> { new SqlParameter("@external_id", SqlDbType.NVarChar) { Value = externalId.Value.ToString() } });
        }

        /// <summary>
        /// The user of the mandator whose login is <paramref name="userName"/>.
        /// </summary>
        public static int? GetUserIdFromUsername(string userName, Guid mandatorId)
        {
            if (string.IsNullOrEmpty(userName))
                return null;
            return GetUserId("sp_GetUserIdFromUsername", new List<SqlParameter>
            {
                new SqlParameter("@userName", SqlDbType.NVarChar) { Value = userName },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId }
            });
        }

        /// <summary>
        /// The user the mandator's automatic scripts act as (<see cref="UserType.Script"/>); null if the mandator has none.
        /// </summary>
        public static int? GetAutoScriptUser(Guid mandatorId)
        {
            return GetUserId("sp_GetSpecialUserId", new List<SqlParameter>
            {
                new SqlParameter("@mandant_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@userType", SqlDbType.NVarChar) { Value = ((int)UserType.Script).ToString() }
            });
        }

        /// <summary>
        /// Creates a new password reset link id for the user (replacing an older one).
        /// </summary>
        public static Result<Guid?> ApplyUserPasswordResetLinkId(int userId)
        {
            const string sp = "sp_ApplyUserPasswordResetLinkId";
            var linkId = Guid.NewGuid();
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@passwordResetLink_id", SqlDbType.UniqueIdentifier) { Value = linkId }
            };

            using (var db = new DbAccess())
            {
                int result;
                try
                {
                    result = db.Execute(sp, parameters);
                }
                catch (SqlException ex)
                {
                    log.Error("executing '" + sp + "' failed", ex);
                    return Result.Fail<Guid?>($"SqlException occurred calling {sp}, check the log for details.");
                }
                if (result != 0)
                    return Result.Fail<Guid?>($"Call to {sp} failed with return value {result}");
            }
            return Result.Ok<Guid?>(linkId);
        }

        /// <summary>
        /// The current password reset link id of the user; null if there is none.
        /// </summary>
        public static Guid? GetUserPasswordResetLinkId(int userId)
        {
            DataRow row = DbProcedures.GetFirstRow("sp_GetUserPasswordResetLinkId", new List<SqlParameter> { new SqlParameter("@user_id", SqlDbType.Int) { Value = userId } });
            return row == null || row.IsNull(0) ? (Guid?)null : (Guid)row[0];
        }

        /// <summary>
        /// The user of a password reset link id; null if the link id is unknown or expired.
        /// </summary>
        public static int? GetUserFromPasswordResetLinkId(Guid passwordResetLinkId)
        {
            return GetUserId("sp_GetUserFromPasswordResetLinkId", new List<SqlParameter>
            {
                new SqlParameter("@passwordResetLink_id", SqlDbType.UniqueIdentifier) { Value = passwordResetLinkId }
            });
        }

        private static int? GetUserId(string sp, List<SqlParameter> parameters)
        {
            DataRow row = DbProcedures.GetFirstRow(sp, parameters);
            return row == null || row.IsNull(0) ? (int?)null : Convert.ToInt32(row[0]);
        }
    }
}
