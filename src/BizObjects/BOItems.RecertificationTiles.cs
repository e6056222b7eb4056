/*
 * Builds one page of recertification tiles for items that are expired or soon to expire. It loads
 * the user, gets the certification types their mandator allows, and calls a stored procedure with
 * paging, the expiration filter and that type list. Each row becomes a tile entry carrying its
 * image URL, item type, expiry date, state and info link.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.UI;
using Veldabex.Web.ViewModel.ListEntries;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects
{
  public sealed partial class BOItems : IItemData
  {
    /// <summary>
    /// Get list of expired or soon to expire item tile entries
    /// </summary>
    public static List<RecertificationItemTileEntry> GetRecertificationItemTileEntries(int userId, Guid mandatorId, int pageIndex, int recordsPerPage, int expirationState, string urlRoot, Uri requestUrl)
    {
      var user = AppUser.Get(userId);
      // The allowed types come from the user's own MandantId, not from the mandatorId argument.
      var allowedTypes = BOExpiredItems.GetAllowedCertificationTypesForMandator(user.MandantId);

      // The type list travels as a one-column ("value") table-valued parameter of type
      // dbo.typeIntList.
      var param = new DynamicParameters(new
      {
        UserId = userId,
        MandatorId = mandatorId,
        pageIndex,
        recordsPerPage,
        expirationState,
        TypeIntList = DbUtil.ConvertToDataTable(allowedTypes.Cast<int>(), "value").AsTableValuedParameter("dbo.typeIntList"),
      });

      param.Add("@recordsInDatabase", dbType: DbType.Int32, direction: ParameterDirection.Output);

      using (var db = Database.CreateConnection())
      {
        db.Open();

        // ToList runs inside the using block, so every row is mapped before the connection is
        // disposed.
        return db.Query("sp_TileRecertificationItems", param, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure).Select(x =>
        {
          Guid id = x.id;
          // A null image_file_id gives a null image URL.
          var imageFile = x.image_file_id != null ? BOFiles.GetFileURL(typeof(BOFiles), urlRoot, x.image_file_id.ToString(), true) : null;
          string imageUrl = imageFile;
          // A missing type falls back to ItemType.Unknown.
          var itemType = x.itemType_id != null ? (ItemType)WELRODOR.Utils.CommonHelper.GetInt(x.itemType_id.ToString()) : Core.Enums.ItemType.Unknown;
          DateTime? validUntilDate = WELRODOR.Utils.CommonHelper.GetDate(x.expirationDate);
          // A null state is treated as NoneExpiring.
          ExpirationStates itemExpirationState = x.expirationState != null ? (ExpirationStates)WELRODOR.Utils.CommonHelper.GetInt(x.expirationState) : ExpirationStates.NoneExpiring;

          // The item type is cast straight to LinkedObjectType, so the link depends on both enums
          // sharing numeric values.
          var linkGenerator = Linker.LinkerFactory.CreateGenerator(
             new Linker.LinkSpecification
             {
               LinkedObjectId = id,
               LinkedObjectType = (LinkedObjectType)itemType,
               LinkType = Linker.ItemLinkType.Info,
             },
             user.Mandator, user, requestUrl, urlRoot);

          // The date format comes from the user's resource string, and a new Localization is built
          // for each row.
          return new RecertificationItemTileEntry(id, itemType, imageUrl, x.titleForLearner.ToString(), x.description, linkGenerator.GenerateLink(), validUntilDate, itemExpirationState, new Localization(user.ResourceString).ShortDateOnlyFormat);
        }).ToList();
      }
    }
  }
}
