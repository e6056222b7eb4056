using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Commits and removes versions of versioned tables.
    /// </summary>
    [ComVisible(true)]
    public partial class DbVersionData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DbVersionData));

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

            using (var dbAccess = new DbAccess())
            {
                int retValue;
                try
                {
                    retValue = dbAccess.Execute(sp, parms);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in DeleteTempVersion: " + ex);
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
