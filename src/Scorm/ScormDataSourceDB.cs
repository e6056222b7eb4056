/*
 * Reads and changes SCORM session data in SQL Server through Dapper: each method opens its own
 * connection from Database, runs one stored procedure or query, and turns a SqlException into a
 * failed Result after logging it. Finishing a session is a commit with the final flag set, and
 * finishing all sessions of a user and theme first reads their IDs, then finishes each one through
 * that same commit path. Exception types other than SqlException are not caught here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces.Scorm;
using Veldabex.DataAccess;

namespace Veldabex.Scorm
{
    /// <summary>
    /// The SCORM sessions' data in the database.
    /// </summary>
    internal class ScormDataSourceDB : IScormDataSource
    {
        /// <summary>
        /// One logger shared by all instances; SQL errors are logged here before they are returned
        /// as failures.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ScormDataSourceDB));

        public Result ScormLmsCommit(StatusChangeReasons createdReason, Guid scormSessionId, DateTime? timestampLocalTime, bool isFinal = false)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@SessionID", scormSessionId, DbType.Guid);
            parameters.Add("@CreatedReason", (int)createdReason, DbType.Int32);
            // A null timestamp goes to the procedure as database NULL.
            parameters.Add("@Timestamp", timestampLocalTime, DbType.DateTime);
            parameters.Add("@IsFinal", isFinal, DbType.Boolean);
            // As a ReturnValue parameter, @RetVal receives the procedure's RETURN value, which can
            // be read only after Execute has run.
            parameters.Add("@RetVal", null, DbType.Int32, ParameterDirection.ReturnValue);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    connection.Execute(
                        "sp_SCORMLMSCommit",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    // 0 means success; a return of, say, 5 yields a failure naming 5 and the
                    // session.
                    var retVal = parameters.Get<int>("@RetVal");

                    return retVal == 0
                        ? Result.Ok()
                        : Result.Fail("Non zero return value {0} from sp_SCORMLMSCommit for session {1}", retVal, scormSessionId);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_SCORMLMSCommit", ex);
                    // The failure carries only the exception message; the full exception goes to
                    // the log.
                    return Result.Fail(ex.Message);
                }
            }
        }

        public Result ScormLmsFinish(StatusChangeReasons createdReason, Guid scormSessionId, DateTime? timestampLocalTime)
        {
            // finishing is the session's last commit
            return ScormLmsCommit(createdReason, scormSessionId, timestampLocalTime, true);
        }

        public Result<Guid?> TryFindScormSession(int userId, Guid themeId, string scoRefId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // QueryFirstOrDefault<Guid?> gives null when no row matches, so "not found" is
                    // a successful result holding null, while a failure means the query itself
                    // failed.
                    Guid? sessionId = connection.QueryFirstOrDefault<Guid?>(
                        "SELECT TOP 1 SessionID FROM tblScormSessions WHERE UserID=@userId AND theme_id=@themeId AND RefID=@scoRefId",
                        new { userId, themeId, scoRefId },
                        commandTimeout: Database.CommandTimeout
                    );

                    return Result.Ok(sessionId);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while looking for a SCORM session", ex);
                    return Result.Fail<Guid?>(ex.Message);
                }
            }
        }

        public Result FinishAllForUserAndTheme(int userId, Guid themeId, StatusChangeReasons finishReason, DateTime? timestampLocalTime = null)
        {
            List<Guid> sessionIds;

            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    // The IDs are read fully into a list before the connection is disposed; each
                    // finish below opens its own connection.
                    sessionIds = connection.Query<Guid>(
                        "SELECT SessionID FROM tblScormSessions WHERE UserID=@userId AND theme_id=@themeId",
                        new { userId, themeId },
                        commandTimeout: Database.CommandTimeout
                    ).ToList();
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while reading the SCORM sessions of a user and theme", ex);
                    return Result.Fail(ex.Message);
                }
            }

            // Select is lazy and ToList runs every finish; a failure doesn't stop the rest. E.g.
            // with three sessions where the second fails, all three are tried and the result fails
            // with one error message.
            var errors = sessionIds
                .Select(sessionId => ScormLmsFinish(finishReason, sessionId, timestampLocalTime))
                .Where(result => result.Failure)
                .Select(result => result.Error)
                .ToList();

            // With no sessions the error list is empty and the result is Ok; several errors are
            // joined one per line.
            return errors.Count == 0
                ? Result.Ok()
                : Result.Fail(string.Join(Environment.NewLine, errors));
        }

        public Result<bool> DoPseudonymiseUserData(Guid themeId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    bool? doPseudonymise = connection.QueryFirstOrDefault<bool?>(
                        "sp_GetSCORMPseudonymiseUserData",
                        new { theme_id = themeId },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    // GetValueOrDefault maps no row or a NULL value to false, so pseudonymisation
                    // is off unless the procedure returns true.
                    return Result.Ok(doPseudonymise.GetValueOrDefault());
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_GetSCORMPseudonymiseUserData", ex);
                    return Result.Fail<bool>(ex.Message);
                }
            }
        }

        public Result<string> GetOrCreatePseudonym(int userId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();

                try
                {
                    string pseudonym = connection.QueryFirstOrDefault<string>(
                        "sp_GetOrCreateSCORMPseudonym",
                        new { UserID = userId },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout
                    );

                    // A null or empty pseudonym counts as a failure, so a successful result always
                    // holds a non-empty string.
                    return string.IsNullOrEmpty(pseudonym)
                        ? Result.Fail<string>("sp_GetOrCreateSCORMPseudonym returned no pseudonym for user {0}", userId)
                        : Result.Ok(pseudonym);
                }
                catch (SqlException ex)
                {
                    log.Error("SQL Exception while executing sp_GetOrCreateSCORMPseudonym", ex);
                    return Result.Fail<string>(ex.Message);
                }
            }
        }
    }
}
