/*
 * Loads one page of a user's assigned item tiles by calling the sp_TileAssignedItems stored
 * procedure through Dapper. The method arguments become procedure parameters. Each returned
 * dynamic row is mapped to a DirectAssignedTileEntry carrying an image URL, a parsed type and
 * dates, an info link built for the user's mandator, and the user's resource-string lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Data.Common;

using System.Web;
using Veldabex.DataAccess;
using Veldabex.Core;
using Veldabex.Web.ViewModel;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Web.ViewModel.ListEntries;

using Veldabex.Core.Enums;
using Dapper;

namespace Veldabex.BizObjects
{
    public sealed partial class BOItems : IItemData
    {
        /// <summary>
        /// Paging and filter arguments go to the procedure as given; urlRoot and requestUrl are
        /// used only to build the image URL and link for each row.
        /// </summary>
        public static List<DirectAssignedTileEntry> GetAssignedItemTileEntries(int userId, Guid? mandatorId, int pageIndex, int recordsPerPage, string urlRoot, Uri requestUrl
            , Guid? topicAreaId = null, ItemType? itemType = ItemType.All, List<ProgressState> statusFilter = null)
        {
            // ItemType.All is sent as null. A null statusFilter becomes an empty list, sent as a
            // dbo.typeIntList table-valued parameter whose single column is named value.
            var parameters = new DynamicParameters(new
            {
                pUserId = userId,
                pMandatorId = mandatorId,
                pPageIndex = pageIndex,
                pRecordsPerPage = recordsPerPage,
                pTopicAreaId = topicAreaId,
                pItemType_id = (itemType == ItemType.All) ? null : itemType,
                pStatusFilter = (statusFilter ?? new List<ProgressState>()).Cast<int>().ToList().ConvertToDataTable("value").AsTableValuedParameter("dbo.typeIntList")
            });
            parameters.Add("@recordsInDatabase", dbType: DbType.Int32, direction: ParameterDirection.Output);

            AppUser myAppUser = AppUser.Get(userId);
            // The user's ResourceString method is captured once as a delegate, and every entry
            // built below shares it.
            var resFunc = (Func<string, string>)myAppUser.ResourceString;

            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();
                // Buffered mode reads all rows before the projection. ToList runs the mapping
                // inside the using block, so the finished list is returned before the connection
                // is disposed.
                return conn.Query("sp_TileAssignedItems", parameters, null, buffered: true, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure)
                    .Select(x =>
                    {
                        Guid id = (Guid)x.id;
                        string imageUrl = (x.image_file_id != null) ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true) : null;
                        // A null type column yields ItemType.All. Otherwise the column is parsed
                        // through its string form, so a column value of 3 becomes (ItemType)3.
                        ItemType type = (x.itemType_id != null) ? (ItemType)WELRODOR.Utils.CommonHelper.GetInt(x.itemType_id.ToString()) : ItemType.All;
                        DateTime? startDate = (x.startDate != null) ? WELRODOR.Utils.CommonHelper.GetDate(x.startDate.ToString()) : null;
                        DateTime? endDate = (x.endDate != null) ? WELRODOR.Utils.CommonHelper.GetDate(x.endDate.ToString()) : null;
                        // The cast to LinkedObjectType maps by numeric value only, so the link
                        // targets whatever LinkedObjectType member shares the item type's number.
                        ILinkGenerator linkGenerator = LinkerFactory.CreateGenerator(new LinkSpecification
                        {
                            LinkedObjectId = id,
                            LinkedObjectType = (LinkedObjectType)type,
                            LinkType = ItemLinkType.Info
                        }, myAppUser.Mandator, myAppUser, requestUrl, urlRoot, false, null);

                        return new DirectAssignedTileEntry(
                            id,
                            type,
                            imageUrl,
                            x.titleForLearner,
                            x.info,
                            linkGenerator.GenerateLink(),
                            startDate,
                            endDate,
                            resFunc
                        );
                    }).ToList();
            }
        }
    }
}
