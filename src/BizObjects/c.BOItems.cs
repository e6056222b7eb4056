/*
 * Builds one page of education-time tiles for a user by calling the stored procedure
 * sp_TileEducationTimeItems and turning each returned row into an EducationTimeTileEntry. The
 * mandator's available item types for qualifications go to the procedure as a table-valued
 * parameter. Each row gets an image URL, its item type, numeric fields and an info link from a
 * link generator built for the requesting user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Dynamic;

using WELRODOR.Utils;
using Veldabex.BizObjects.Linker;

using Veldabex.Core;
using Veldabex.Core.Enums;

using Veldabex.DataAccess;

using Veldabex.Web;
using Veldabex.Web.ViewModel.ListEntries;


using Dapper;

using Veldabex.BizObjects.DataAccess;
using System.Transactions;


namespace Veldabex.BizObjects
{
	/// <summary>
	/// <b>Items</b> class as a Business Object.
	/// </summary>
	/// <remarks>
	/// 	This is the Business Layer of the <b>Items</b> class. Put here all code
	/// 	that is related to business rules.
	/// </remarks>
	public sealed partial class BOItems : Veldabex.BizObjects.DataAccess.IItemData
	{
        #region Lists

        public static List<EducationTimeTileEntry> GetEducationTimeItemTileEntries(int userId, Guid mandatorId, int pageIndex, int recordsPerPage, ItemType itemType
            , Guid? qualificationId, int nowReadyForScore, Func<string, string> resourceString, string urlRoot, Uri requestUrl)
        {

            // The mandator is loaded only to read the item types it allows for qualifications.
            var mandator = BOMandator.GetMandator(mandatorId);
            // Dapper maps each anonymous property to a procedure parameter of the same name; the
            // item type list becomes a single-column table named "value", typed as
            // dbo.typeIntList.
            var param = new DynamicParameters(new
            {
                userId,
                mandatorId,
                pageIndex,
                recordsPerPage,
                itemType,
                qualificationId,
                nowReadyForScore,
                availableItemTypesForQualifications = DbUtil.ConvertToDataTable(mandator.AvailableItemTypesForQualifications.Cast<int>(), "value").AsTableValuedParameter("dbo.typeIntList")
            });
            param.Add("@recordsInDatabase", direction: ParameterDirection.Output, dbType: DbType.Int32);

            // The user is loaded once, outside the row mapping, and reused with its mandator for
            // every row's link generator.
            var learnerproductEvaluated = AppUser.Get(userId, false);

            using (IDbConnection conn = Database.CreateConnection())
            {
                conn.Open();

                // ToList runs the mapping while the connection is still open, before the using
                // block disposes it.
                var entries = conn.Query("sp_TileEducationTimeItems", param, commandType: CommandType.StoredProcedure, commandTimeout: Database.CommandTimeout).Select(x =>
                {
                    Guid id = x.id;
                    string imageUrl = x.image_file_id != null ? BOFiles.GetFileURL(urlRoot, x.image_file_id.ToString(), true) : null;
                    // A null type id becomes ItemType.Unknown; that numeric value is then cast to
                    // LinkedObjectType for the link specification.
                    ItemType entryItemType = x.itemType_id != null ? (ItemType)CommonHelper.GetInt(x.itemType_id.ToString()) : ItemType.Unknown;
                    // A missing education time defaults to 0, while trainingCount and
                    // availableFrom may stay null.
                    int educationTime = CommonHelper.GetInt(x.educationTime, 0);
                    int? trainingCount = CommonHelper.GetInt(x.trainingCount);
                    DateTime? availableFrom = CommonHelper.GetDate(x.availableFrom);

                    ILinkGenerator linkGenerator = LinkerFactory.CreateGenerator(new LinkSpecification() { LinkedObjectId = id, LinkedObjectType = (LinkedObjectType)entryItemType, LinkType = ItemLinkType.Info }
                        , learnerproductEvaluated.Mandator, learnerproductEvaluated, requestUrl, urlRoot, false, null);

                    return new EducationTimeTileEntry(
                        resourceString
                        , id
                        , entryItemType
                        , imageUrl
                        , x.titleForLearner.ToString()
                        , x.description
                        , linkGenerator.GenerateLink()
                        , educationTime
                        , availableFrom
                        , trainingCount
                        );
                }).ToList();

                return entries;
            }
        }

        #endregion

    }
}
