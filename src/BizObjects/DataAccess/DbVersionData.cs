using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Creates, commits and removes versions of versioned tables.
    /// </summary>
    [ComVisible(true)]
    public partial class DbVersionData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbVersionData));

        /// <summary>
        /// Creates a temporary version of <paramref name="entity"/>: executes the stored procedure <paramref name="sp"/> with
        /// <paramref name="parameters"/> and @version (input and output, starting at <paramref name="version"/>; output only if that is null)
        /// and sets the version the procedure gives back with <paramref name="setVersion"/>.
        /// </summary>
        /// <param name="caller">Name of the calling method, for the log</param>
        public static Result<T> CreateTempVersion<T>(string sp, object parameters, int? version, T entity, Action<int> setVersion, [CallerMemberName] string caller = null)
        {
            var param = ExecuteTempVersion(sp, parameters, version, caller);
            if (param == null)
            {
                return Result.Fail<T>($"SqlException occurred calling {sp}, check the log for details.");
            }

            setVersion(param.Get<int>("@version"));
            return Result.Ok(entity);
        }

        /// <summary>
        /// Creates a temporary version as <see cref="CreateTempVersion{T}(string, object, int?, T, Action{int}, string)"/> does (@version output only), where the procedure
        /// may create none: returns the new version, null if the procedure gave none back.
        /// </summary>
        /// <param name="caller">Name of the calling method, for the log</param>
        public static Result<int?> CreateTempVersionIfChanged(string sp, object parameters, [CallerMemberName] string caller = null)
        {
            var param = ExecuteTempVersion(sp, parameters, null, caller);
            if (param == null)
            {
                return Result.Fail<int?>($"SqlException occurred calling {sp}, check the log for details.");
            }

            return Result.Ok(param.Get<int?>("@version"));
        }

        /// <summary>
        /// Creates a temporary version of <paramref name="entity"/> with <see cref="DbAccess"/>: executes the stored procedure
        /// <paramref name="sp"/> with <paramref name="parms"/> and @version (input and output, starting at <paramref name="version"/>),
        /// fails also if the procedure returns an error code, and sets the version the procedure gives back (if any) with <paramref name="setVersion"/>.
        /// </summary>
        /// <param name="caller">Name of the calling method, for the log</param>
        public static Result<T> CreateTempVersion<T>(string sp, List<SqlParameter> parms, int version, T entity, Action<int> setVersion, [CallerMemberName] string caller = null)
        {
            var versionParameter = new SqlParameter("@version", SqlDbType.Int) { Value = version, Direction = ParameterDirection.InputOutput };
            parms.Add(versionParameter);

            var result = Execute(sp, parms, caller);
            if (result.Failure)
            {
                return Result.Fail<T>(result.Error);
            }

            if (versionParameter.Value != null && versionParameter.Value != DBNull.Value)
            {
                setVersion(Convert.ToInt32(versionParameter.Value));
            }
            return Result.Ok(entity);
        }

        /// <summary>
        /// Executes the stored procedure <paramref name="sp"/> that creates a temporary version; its parameters with @version after the call,
        /// null if it failed (logged).
        /// </summary>
        private static DynamicParameters ExecuteTempVersion(string sp, object parameters, int? version, string caller)
        {
            var param = new DynamicParameters(parameters);
            if (version.HasValue)
            {
                param.Add("@version", version.Value, DbType.Int32, ParameterDirection.InputOutput);
            }
            else
            {
                param.Add("@version", dbType: DbType.Int32, direction: ParameterDirection.Output);
            }

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Execute(sp, param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in " + caller + ": " + ex);
                    return null;
                }
            }

            return param;
        }

        /// <summary>
        /// Deletes the temporary version <paramref name="version"/> of the row <paramref name="id"/> (column <paramref name="idColumnName"/>) in the table <paramref name="tableName"/>.
        /// </summary>
        public static Result DeleteTempVersion(Guid id, int version, string tableName, string idColumnName)
        {
            const string sp = "sp_DeleteTempVersion";

            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@version", SqlDbType.Int) { Value = version },
                new SqlParameter("@tableName", SqlDbType.NVarChar, 128) { Value = tableName },
                new SqlParameter("@idColumnName", SqlDbType.NVarChar, 128) { Value = idColumnName }
            };

            return Execute(sp, parms, "DeleteTempVersion");
        }

        /// <summary>
        /// Executes the stored procedure <paramref name="sp"/> of the versioning with <see cref="DbAccess"/>; fails if it throws a
        /// <see cref="SqlException"/> (logged, naming <paramref name="caller"/>) or returns an error code.
        /// </summary>
        private static Result Execute(string sp, List<SqlParameter> parms, string caller)
        {
            using (var dbAccess = new DbAccess())
            {
                int retValue;
                try
                {
                    retValue = dbAccess.Execute(sp, parms);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in " + caller + ": " + ex);
                    return Result.Fail($"SqlException occurred calling {sp}, check the log for details.");
                }

                if (retValue != 0)
                {
                    return Result.Fail($"Call to {sp} failed with return value {retValue}");
                }
            }

            return Result.Ok();
        }
    }
}
