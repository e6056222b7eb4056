using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The contents (uploaded files) of items (table tblItemContents) and their temporary versions.
    /// </summary>
    [ComVisible(true)]
    public class BOItemContents : IItemContentData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOItemContents));

        public Result<ItemContent> CreateTempVersion(ItemContent itemContent, string currentContentFolder)
        {
            if (itemContent == null)
            {
                // no content given: nothing to version
                return Result.Ok<ItemContent>(null);
            }

            const string sp = "sp_CreateItemContentTempVersion";
            var param = new DynamicParameters(new
            {
                item_id = itemContent.ItemId,
                mandator_id = itemContent.MandatorId,
                name = itemContent.Name,
                size = itemContent.Size,
                checksum = itemContent.Checksum,
                contentTypeFolder = itemContent.ContentTypeFolder,
                currentContentFolder
            });
            param.Add("@version", dbType: DbType.Int32, direction: ParameterDirection.Output);

            using (var connection = Database.CreateConnection())
            {
                try
                {
                    connection.Execute(sp, param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout);
                }
                catch (SqlException ex)
                {
                    log.Error("Exception in CreateTempVersion: " + ex);
                    return Result.Fail<ItemContent>($"SqlException occurred calling {sp}, check the log for details.");
                }
            }

            // no new version: the content did not change
            var version = param.Get<int?>("@version");
            if (!version.HasValue)
            {
                return Result.Ok<ItemContent>(null);
            }

            itemContent.Version = version.Value;
            return Result.Ok(itemContent);
        }

        public bool RemoveTempVersion(Guid itemId, int version)
        {
            return DbVersionData.DeleteTempVersion(itemId, version, "tblItemContents", "item_id").Success;
        }
    }
}
