/*
 * Builds the URL for an edu offer, choosing its form from the first supported type in the link
 * specification. The constructor validates inputs and extracts the offer GUID once. GenerateLink
 * then returns either an info page link passed through InfoLinkHelper.GetLink or an absolute start
 * link carrying the offer id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generate a link to an edu offer.
    /// </summary>
    public class EduOfferLinkGenerator : BaseLinkGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EduOfferLinkGenerator));

        private readonly Guid _eduOfferId;
        private readonly IReadOnlyList<ItemLinkType> _linkTypes;
        private readonly Mandator _mandator;
        private readonly Uri _requestUri;
        private readonly string _applicationPath;

        public EduOfferLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri,
            string applicationPath)
            : base(linkSpec)
        {
            // applicationPath is the only argument not checked; it is passed to the URL helpers as
            // is.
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
            _eduOfferId = linkSpec.LinkedObjectId.GetGuid();
            // An empty GUID is rejected, so every generated link carries a non-empty offer id.
            if (_eduOfferId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(nameof(linkSpec), "Expected object ID to be a non empty GUID");
            }

            _linkTypes = linkSpec.LinkTypes;
            _mandator = mandator;
            _requestUri = requestUri;
            _applicationPath = applicationPath;
        }

        public override string GenerateLink()
        {
            string room = GetRoom();
            // Types are tried in list order and the first supported one returns, so [Direct,
            // Execute] yields the info link. An empty list, or one with no supported type, reaches
            // the NotImplementedException.
            foreach (var linkType in _linkTypes)
            {
                if (linkType == ItemLinkType.Info || linkType == ItemLinkType.Direct)
                {
                    if (linkType == ItemLinkType.Direct)
                    {
                        Log.InfoFormat("Generating edu offer direct link as info link for edu offer '{0}'", _eduOfferId);
                    }
                    // Direct is served by the same info link. The URL gets the room, sub-room
                    // EduOfferInfo, the offer id, the item type and fullSize=true. After that, the
                    // room's menu entry id, or null when there is none, goes to addMenuParam.
                    var link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Default.aspx", UrlParams.Room, room), UrlParams.SubRoom,"EduOfferInfo"), UrlParams.EduOffer, _eduOfferId);
                    link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(link, UrlParams.ItemType, ItemType.EduOffer.GetHashCode()), "fullSize", "true");

                    var menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room);
                    link = addMenuParam(link, menuItem?.Id);  

                    return Veldabex.BizObjects.Linker.InfoLinkHelper.GetLink(mandator: _mandator, linkUrl: link, _requestUri, _applicationPath);
                }
                else if (linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
                {
                    // Execute and ExecuteNew share one URL: the rooted absolute Default.aspx for
                    // this mandator with Room and eduOfferId values and the GUID as fragment. This
                    // URL is returned without InfoLinkHelper.GetLink.
                    return LinkBuilder.AddFragment(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(Veldabex.BizObjects.Linker.InfoLinkHelper.MapPathToRootAbsolute("~/Default.aspx", _requestUri, _applicationPath, _mandator.Id), "Room", room), "eduOfferId", this._eduOfferId), this._eduOfferId.ToString());
                }
            }

            throw new NotImplementedException("None of the requested ItemLinkTypes '" + string.Join(", ", _linkTypes) + "' are supported.");
        }
    }
}
