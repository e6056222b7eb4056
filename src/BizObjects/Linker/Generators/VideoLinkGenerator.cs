/*
 * Builds links to a video item. Info and Direct go to the VideoInfo page built by BaseUrl, with
 * Direct adding auto-start. Execute and ExecuteNew go to the VideoPlayer or VideoPlayerNew
 * sub-room of the Curriculum room on Lightbox.aspx. Each returned URL passes through
 * InfoLinkHelper.GetLink, and GenerateLink(out) also sets an overlay flag in LinkOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.BizObjects.Linker;
using Veldabex.Core.Enums;
using Veldabex.Web.UI;

namespace Veldabex.BizObjects.Linker.Generators
{
    public class VideoLinkGenerator : BaseLinkGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoLinkGenerator));

        private readonly Guid _videoId;
        private readonly IReadOnlyList<ItemLinkType> _linkTypes;
        private readonly Mandator _mandator;
        private readonly Uri _requestUri;
        private readonly string _applicationPath;
        private readonly string _eduOffer_id;
        private readonly string _module_id;

        /// <summary>
        /// Recomputed on each read. It uses the room from GetRoom, then adds sub-room VideoInfo,
        /// the video id and the item type. It passes module and edu offer keys to copyQueryIdParams
        /// and ends with the room's menu entry id, or null, for addMenuParam.
        /// </summary>
        private string BaseUrl
        {
            get
            {
                string room = GetRoom();
                var link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Desktop.aspx", UrlParams.Room, room), UrlParams.SubRoom, "VideoInfo"), UrlParams.Item, this._videoId);
                link = LinkBuilder.AddQueryParam(link, UrlParams.ItemType, ItemType.Video.GetHashCode());

                copyQueryIdParams(_requestUri, new string[] { UrlParams.Module, UrlParams.EduOffer}, ref link);

                MenuEntry menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room);
                link = addMenuParam(link, (menuItem != null ? (int?)menuItem.Id : null));
                return link;
            }
        }

        public VideoLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri,
            string applicationPath)
            : base(linkSpec)
        {
            if (linkSpec == null)
            {
                throw new ArgumentNullException(nameof(linkSpec));
            }
            if (mandator == null)
            {
                throw new ArgumentNullException(nameof(mandator));
            }
            if (requestUri == null)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            _videoId = linkSpec.LinkedObjectId.GetGuid();
            if (_videoId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(nameof(linkSpec), "Expected object ID to be a non empty GUID");
            }

            _linkTypes = linkSpec.LinkTypes;
            _mandator = mandator;
            _requestUri = requestUri;
            _applicationPath = applicationPath;

            
            // The query is parsed once at construction, and a key absent from the request query
            // gives null.
            var parameters = HttpUtility.ParseQueryString(_requestUri.Query);
            _eduOffer_id = parameters["eduOffer_id"];
            _module_id = parameters["module_id"];
        }

        public override string GenerateLink()
        {
            foreach (ItemLinkType linkType in this._linkTypes)
            {
                // Types are tried in list order and the first handled one returns, so [ExecuteNew,
                // Info] returns the VideoPlayerNew link.
                if (linkType == ItemLinkType.Info)
                {
                    return InfoLinkHelper.GetLink(mandator: this._mandator, linkUrl: BaseUrl, requestUri: this._requestUri, applicationUrl: this._applicationPath);
                }

                if (linkType == ItemLinkType.Direct)
                {
                    return InfoLinkHelper.GetLink(mandator: this._mandator, linkUrl: LinkBuilder.AddQueryParam(BaseUrl, UrlParams.AutoStart, "1"), requestUri: this._requestUri, applicationUrl: this._applicationPath);
                }

                else if (linkType == ItemLinkType.Execute)
                {
                    // The player link uses the fixed Curriculum room rather than GetRoom and
                    // writes the literal key "SubRoom". The menu parameter is added only when a
                    // Curriculum menu entry exists, whereas BaseUrl passes null to addMenuParam in
                    // that case.
                    string link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Lightbox.aspx", UrlParams.Room, "Curriculum"), "SubRoom", "VideoPlayer"), UrlParams.Id, _videoId);

                    MenuEntry menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey("Curriculum");
                    if (menuItem != null)
                    {
                        link = LinkBuilder.AddQueryParam(link, UrlParams.Menu, menuItem.Id);
                    }

                    return InfoLinkHelper.GetLink(mandator: this._mandator, linkUrl: link, requestUri: this._requestUri, applicationUrl: this._applicationPath);
                }
                else if (linkType == ItemLinkType.ExecuteNew)
                {
                    // Same as Execute apart from the VideoPlayerNew sub-room.
                    string link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Lightbox.aspx", UrlParams.Room, "Curriculum"), "SubRoom", "VideoPlayerNew"), UrlParams.Id, _videoId);

                    MenuEntry menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey("Curriculum");
                    if (menuItem != null)
                    {
                        link = LinkBuilder.AddQueryParam(link, UrlParams.Menu, menuItem.Id);
                    }

                    return InfoLinkHelper.GetLink(mandator: this._mandator, linkUrl: link, requestUri: this._requestUri, applicationUrl: this._applicationPath);
                }
            }

            // Reached for an empty list or one with no Info, Direct, Execute or ExecuteNew.
            throw new NotImplementedException("None of the requested ItemLinkTypes '" + string.Join(", ", this._linkTypes) + "' are supported.");
        }

        public override string GenerateLink(out LinkOptions linkOptions)
        {
            // IsOverlay checks the whole list, not the type that produced the URL. [Info, Execute]
            // returns the info link with IsOverlay true, while [ExecuteNew] alone gives false.
            linkOptions = new LinkOptions() {IsOverlay = this._linkTypes.Contains(ItemLinkType.Execute)};
            return GenerateLink();
        }
    }
}
