/*
 * Reads external item data and manages temporary versions of it. SelectItem returns a raw DataRow
 * through DbAccess, while GetExternalItem loads a typed ExternalItem through Dapper for a user and
 * an optional version. CreateTempVersion and RemoveTempVersion hand the item's fields and table
 * name to DbVersionData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Constants.Database;
using Veldabex.Core.DTO;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// External items (table tblExternalItems): education done outside of Veldabex.
    /// </summary>
    [ComVisible(true)]
    public class BOExternalItems : IExternalItemData
    {
        /// <summary>
        /// The external item data of the item <paramref name="itemId"/>, null if there is none.
        /// </summary>
        public static DataRow SelectItem(Guid itemId)
        {
            var parameters = new List<SqlParameter> { new SqlParameter("@item_id", itemId) };

            using (var db = new DbAccess())
            {
                var dataSet = db.GetDataSetRows("sp_GetExternalItem", parameters);
                // Null when the data set is null, has no table, or its first table has no rows;
                // otherwise the first row.
                return dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 ? dataSet.Tables[0].Rows[0] : null;
            }
        }

        public ExternalItem GetExternalItem(Guid id, IAppUser appUser, int? version)
        {
            const string sp = "sp_GetExternalItemVersion";

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // Returns null when the procedure yields no row, for example for an unknown id.
                return connection.QueryFirstOrDefault<ExternalItem>(sp,
                    new { id, user_id = appUser.UserId, version },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }
        }

        public Result<ExternalItem> CreateTempVersion(ExternalItem externalItem)
        {
            // The property names of the anonymous object become the procedure's parameters; the
            // lambda sets the new version number on the passed item.
            return DbVersionData.CreateTempVersion("sp_CreateExternalItemTempVersion", new
            {
                id = externalItem.Id,
                startDate = externalItem.StartDate,
                endDate = externalItem.EndDate,
                target = externalItem.Target,
                organizer = externalItem.Organizer,
                courseUnits = externalItem.CourseUnits,
                location = externalItem.Location,
                externalItemCategory_id = externalItem.ExternalItemCategoryId
            }, externalItem.Version, externalItem, version => externalItem.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            // Only the success flag of the deletion result reaches the caller.
            return DbVersionData.DeleteTempVersion(id, version, TableConstants.ExternalItems, "id").Success;
        }
    }
}
