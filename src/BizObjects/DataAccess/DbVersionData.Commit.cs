/*
 * Commits a versioned object's temporary versions by sending one row per table to sp_CommitVersion
 * as a table-valued parameter, through the shared Execute helper, which turns a SqlException or a
 * non-zero return value into a failed Result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.BizObjects.Versioning;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.DataAccess
{
    public partial class DbVersionData : IVersionData
    {
        /// <summary>
        /// Commits the temporary versions of all tables given by <paramref name="commitInfo"/> for the versioned object <paramref name="id"/>.
        /// </summary>
        public Result CommitVersion(Guid id, List<VersionCommitInfo> commitInfo)
        {
            const string sp = "sp_CommitVersion";

            // Rows.Add fills columns by position, so the column order here must match the value
            // order used in the loop and the column order of dbo.typeVersionCommitInfo.
            var commitTable = new DataTable();
            commitTable.Columns.Add("tableName", typeof(string));
            commitTable.Columns.Add("tableIdentifier", typeof(string));
            commitTable.Columns.Add("isRelationTable", typeof(bool));
            commitTable.Columns.Add("hasRelations", typeof(bool));
            commitTable.Columns.Add("hasTempVersions", typeof(bool));
            // A null list still calls the procedure, with an empty table.
            if (commitInfo != null)
            {
                foreach (var info in commitInfo)
                {
                    commitTable.Rows.Add(info.TableName, info.TableIdentifier, info.IsRelationTable, info.HasRelations, info.HasTempVersions);
                }
            }

            var parms = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                DbUtil.Param("@commitInfo", commitTable, "dbo.typeVersionCommitInfo")
            };

            return Execute(sp, parms, "CommitVersion");
        }
    }
}
