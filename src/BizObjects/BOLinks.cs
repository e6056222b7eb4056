using System;
using System.Data;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Links (table tblLinks) with their item data, and the generated links to items (by their tag).
    /// </summary>
    [ComVisible(true)]
    public class BOLinks : ILinkData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOLinks));

        /// <summary>
        /// Query parameter of the generated links that names the item's tag.
        /// </summary>
        public const string LinkTagParam = "linkTag";

        /// <summary>
        /// Query parameter of the generated links that asks for the info view of the item.
        /// </summary>
        public const string LinkTypeParam = "linkType";

        /// <summary>
        /// The base url (ending with '/') of links to Veldabex: the user's instance link if there is one, else the given base url, else the mandator's external url.
        /// </summary>
        public static string GetLinkBaseUrl(Mandator mandator, string baseUrl = null, string instanceLink = null)
        {
            string url = !string.IsNullOrEmpty(instanceLink)
                ? instanceLink
                : !string.IsNullOrEmpty(baseUrl) ? baseUrl : mandator.BaseExternalUrl;

            return (url ?? string.Empty).TrimEnd('/') + "/";
        }

        /// <summary>
        /// The link to the item with the tag <paramref name="tag"/> (its info view if <paramref name="infoLink"/>).
        /// </summary>
        public static string GenerateLink(string tag, Mandator mandator, string baseUrl, string instanceLink, bool infoLink)
        {
            string link = LinkBuilder.AddQueryParam("Desktop.aspx", UrlParams.MandatorId, mandator.Id, true);
            link = LinkBuilder.AddQueryParam(link, LinkTagParam, tag, true);
            if (infoLink)
            {
                link = LinkBuilder.AddQueryParam(link, LinkTypeParam, ItemLinkType.Info, true);
            }

            return GetLinkBaseUrl(mandator, baseUrl, instanceLink) + link;
        }

        /// <summary>
        /// Finds the item with the tag <paramref name="linkTag"/> for the user.
        /// </summary>
        /// <returns>False if there is no such item</returns>
        public static bool TryGetLinkDetailsByTag(string linkTag, Guid mandatorId, int userId, bool multiMandator, out LinkDetails linkDetails)
        {
            linkDetails = null;
            if (string.IsNullOrEmpty(linkTag))
            {
                return false;
            }

            dynamic row;
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                row = connection.QueryFirstOrDefault("sp_GetLinkDetailsByTag",
                    new { tag = linkTag, mandator_id = mandatorId, user_id = userId, multiMandator },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }

            if (row == null)
            {
                return false;
            }

            linkDetails = new LinkDetails
            {
                LinkedObjectId = (Guid)row.id,
                LinkedObjectType = (LinkedObjectType)CommonHelper.GetInt(row.itemType_id, (int)ItemType.Unknown),
                IsAccessible = CommonHelper.GetBool(row.isAccessible, false),
                IsLinkGenerated = CommonHelper.GetBool(row.isLinkGenerated, false),
                IsInfoLinkGenerated = CommonHelper.GetBool(row.isInfoLinkGenerated, false),
                IsEduCatalogItemAndUnassigned = CommonHelper.GetBool(row.isEduCatalogItemAndUnassigned, false)
            };
            return true;
        }

        public LinkModel GetLink(Guid id, IAppUser appUser)
        {
            return SelectLink(id, null, appUser, false);
        }

        public LinkModel GetLink(Guid id, int version, IAppUser appUser)
        {
            return SelectLink(id, version, appUser, false);
        }

        public LinkModel GetLinkWithoutPermissionCheck(Guid id, IAppUser appUser)
        {
            return SelectLink(id, null, appUser, true);
        }

        private static LinkModel SelectLink(Guid id, int? version, IAppUser appUser, bool ignoreItemRightCheck)
        {
            const string sp = "sp_GetLink";

            Item item;
            Link link = DbProcedures.QueryWithItem<Link>(sp,
                new
                {
                    id,
                    version,
                    user_id = appUser.UserId,
                    ignoreItemRightCheck = ignoreItemRightCheck || appUser.HasFunction(Function.FcnIsAuthorizedForAllItems)
                }, out item);

            if (link == null)
            {
                return null;
            }

            var mapResult = LinkMapper.MapDtoToView(link, item);
            if (mapResult.Failure)
            {
                log.ErrorFormat("Mapping the link '{0}' failed: {1}", id, mapResult.Error);
                return null;
            }
            return mapResult.Value;
        }

        public Result<Link> CreateTempVersion(Link link)
        {
            return DbVersionData.CreateTempVersion("sp_CreateLinkTempVersion", new
            {
                id = link.Id,
                mandator_id = link.MandatorId,
                category_id = link.CategoryId,
                url = link.Url
            }, link.Version, link, version => link.Version = version);
        }

        public bool RemoveTempVersion(Guid id, int version)
        {
            return DbVersionData.DeleteTempVersion(id, version, "tblLinks", "id").Success;
        }
    }
}
