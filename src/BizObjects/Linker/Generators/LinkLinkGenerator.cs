/*
 * Builds links for a stored link item. For Info, BaseUrl assembles a LinkInfo page URL that
 * InfoLinkHelper.GetLink wraps. For Execute, the link record is loaded through BOLinks, with or
 * without a permission check as the specification asks, and a JavaScript window-open call on its
 * stored URL is returned.
 */
using System;
using System.Linq;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Interfaces;
using WELRODOR.Utils;
using System.Web;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using Veldabex.Web.UI;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.Generators
{
    public class LinkLinkGenerator : BaseLinkGenerator
    {
        private readonly Guid _linkId;
        private readonly LinkSpecification _linkSpec;
        private readonly Mandator _mandator;
        private readonly IAppUser _appUser;
        private readonly Uri _requestUri;
        private readonly string _applicationPath;

        /// <summary>
        /// Recomputed on every read. It resolves the room, then adds sub-room LinkInfo, the link
        /// id, the item type and showLink=1. It passes module and edu offer keys to
        /// copyQueryIdParams and ends with the room's menu entry id, or null.
        /// </summary>
        private string BaseUrl
        {
            get
            {
                string room = GetRoom();
                var link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Desktop.aspx", UrlParams.Room, room), UrlParams.SubRoom, "LinkInfo"), UrlParams.Item, this._linkId);
                link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(link, UrlParams.ItemType, ItemType.Link.GetHashCode()), "showLink", "1");

                copyQueryIdParams(_requestUri, new string[] { UrlParams.Module, UrlParams.EduOffer}, ref link);

                MenuEntry menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room);
                link = addMenuParam(link, (menuItem != null ? (int?)menuItem.Id : null));
                return link;
            }
        }


        /// <summary>
        /// The whole specification is kept because GenerateLink reads both LinkTypes and
        /// ShouldExcludePermissionChecks from it.
        /// </summary>
        public LinkLinkGenerator(LinkSpecification linkSpec, Mandator mandator, IAppUser appUser, Uri requestUri, string applicationPath)
            : base(linkSpec)
        {
            this._linkId = linkSpec.LinkedObjectId.GetGuid();
            this._linkSpec = linkSpec;
            this._mandator = mandator;
            this._appUser = appUser;
            this._requestUri = requestUri;
            this._applicationPath = applicationPath;
        }

        public override string GenerateLink()
        {
            // The first matching type wins. Direct is not handled, so [Direct] alone throws while
            // [Direct, Info] yields the info link.
            foreach (ItemLinkType linkType in this._linkSpec.LinkTypes)
            {
                if (linkType == ItemLinkType.Info)
                {
                    return InfoLinkHelper.GetLink(this._mandator, BaseUrl, this._requestUri, this._applicationPath);
                }
                if (linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
                {
                    ILinkData data = new BOLinks();
                    LinkModel link;
                    // When the specification asks to exclude permission checks, the lookup that
                    // skips them is used; otherwise the record is fetched with the
                    // permission-checked call for _appUser.
                    if (this._linkSpec.ShouldExcludePermissionChecks)
                    {
                        link = data.GetLinkWithoutPermissionCheck(this._linkSpec.LinkedObjectId.GetGuid(), this._appUser);
                    }
                    else
                    {
                        link = data.GetLink(this._linkSpec.LinkedObjectId.GetGuid(), this._appUser);
                    }

                    // When no record comes back the result is an empty string, not an exception.
                    if (link == null)
                    {
                        return String.Empty;
                    }
                    // Wrapping the window-open call in javascript:void(...) opens the URL in a new
                    // _blank window while the href itself evaluates to nothing, so the current
                    // page stays.
                    return string.Format("javascript:void({0});", LinkBuilder.BuildJsWindowOpenLink(link.Url, "_blank", null));
                }
            }

            throw new NotImplementedException("None of the requested ItemLinkTypes '" + string.Join(", ", this._linkSpec.LinkTypes) + "' are supported.");
        }
    }
}
