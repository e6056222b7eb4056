/*
 * Runs a sequence of SQL entry actions in one transaction on a newly created connection, adding
 * the same named parameters to every command. Each action's GetCommand text runs as a text
 * command, and the transaction commits after the last action. A SqlException from any action is
 * logged with that action's text, rolls the transaction back and is returned as a failed Result.
 * Other exception types are not caught here and leave through the using blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Deletion.Interfaces;
using Veldabex.Core;

namespace Veldabex.BizObjects.Deletion.Database
{
    /// <summary>
    /// Executes entry actions on the database: every action is one SQL batch, all actions run in one transaction
    /// with the same parameters. If one action fails, nothing is changed.
    /// </summary>
    [ComVisible(true)]
    public class DbEntryActionExecutor
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbEntryActionExecutor));

        /// <summary>
        /// Shared by every action. A new SqlParameter is built from each entry for each command,
        /// because one parameter object cannot sit in two commands' collections.
        /// </summary>
        private readonly IDictionary<string, object> _parameters;

        /// <param name="parameters">parameter name (with '@') and value; null values are passed as NULL</param>
        public DbEntryActionExecutor(IDictionary<string, object> parameters)
        {
            _parameters = parameters ?? new Dictionary<string, object>();
        }

        public Result Execute(IEnumerable<IEntryAction<string>> actions)
        {
            if (actions == null)
                throw new ArgumentNullException("actions");

            using (SqlConnection connection = Veldabex.DataAccess.Database.CreateConnection())
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    // Declared outside the try so that the log and the failure message can name
                    // the action that failed.
                    string command = null;
                    try
                    {
                        foreach (IEntryAction<string> action in actions)
                        {
                            command = action.GetCommand();
                            using (var sqlCommand = new SqlCommand(command, connection, transaction))
                            {
                                sqlCommand.CommandType = CommandType.Text;
                                sqlCommand.CommandTimeout = Veldabex.DataAccess.Database.CommandTimeout;
                                // Every entry is added to every action, whether or not that
                                // action's SQL refers to it.
                                foreach (var parameter in _parameters)
                                {
                                    sqlCommand.Parameters.Add(CreateParameter(parameter.Key, parameter.Value));
                                }
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                    catch (SqlException ex)
                    {
                        log.Error(string.Format("Entry action failed: {0}", command), ex);
                        // Undoes the earlier actions of the same run, so a failure leaves none of
                        // their changes.
                        transaction.Rollback();
                        return Result.Fail(string.Format("Entry action failed ({0}): {1}", ex.Message, command));
                    }
                }
            }
            // Reached only after Commit. An empty action list still opens a connection and commits
            // an empty transaction.
            return Result.Ok();
        }

        /// <summary>
        /// Picks an explicit SQL type for null, Guid, DateTime and bool values. A null is sent as
        /// an NVarChar NULL, because DBNull alone carries no type.
        /// </summary>
        private static SqlParameter CreateParameter(string name, object value)
        {
            if (value == null)
            {
                return new SqlParameter(name, SqlDbType.NVarChar) { Value = DBNull.Value };
            }
            if (value is Guid)
            {
                return new SqlParameter(name, SqlDbType.UniqueIdentifier) { Value = value };
            }
            if (value is DateTime)
            {
                return new SqlParameter(name, SqlDbType.DateTime) { Value = value };
            }
            if (value is bool)
            {
                return new SqlParameter(name, SqlDbType.Bit) { Value = value };
            }
            // Any other value is typed by SqlParameter from its runtime type; for example, an int
            // becomes Int and a string becomes NVarChar.
            return new SqlParameter(name, value);
        }
    }
}
