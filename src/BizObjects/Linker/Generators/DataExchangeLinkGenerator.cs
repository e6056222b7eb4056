/*
 * Builds the link to a data exchange content list. The constructor rejects a null spec, a null
 * request URI and an empty object GUID. GenerateLink walks the requested link types in order and
 * returns on the first one it supports. The result is a Desktop.aspx URL in list mode that also
 * carries any module and edu offer GUIDs copied from the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generator class for information exchange links.
    /// </summary>
    [ComVisible(true)]
    public class DataExchangeLinkGenerator : BaseLinkGenerator
    {
        private readonly Uri _requestUri;
        private readonly string _applicationPath;
        private readonly Guid _dataExchangeId;
        private readonly IReadOnlyList<ItemLinkType> _linkTypes;
        private readonly Mandator _mandator;

        public DataExchangeLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri, string applicationPath) : base(linkSpec)
        {
            if (linkSpec == null)
            {
                throw new ArgumentNullException("linkSpec");
            }

            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            _dataExchangeId = linkSpec.LinkedObjectId.GetGuid();
            if (_dataExchangeId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a non empty GUID");
            }

            _linkTypes = linkSpec.LinkTypes;
            _requestUri = requestUri;
            _applicationPath = applicationPath;
            _mandator = mandator; 
        }

        public override string GenerateLink()
        {
            foreach (ItemLinkType linkType in _linkTypes)
            {
                switch (linkType)
                {
                    // All four supported link types yield the same URL, so it only matters that
                    // one of them is present, not which one.
                    case ItemLinkType.Info:
                    case ItemLinkType.Direct:
                    case ItemLinkType.Execute:
                    case ItemLinkType.ExecuteNew:
                        {
                            var url =
                                "~/Desktop.aspx".AddQueryParam(UrlParams.Room, "DataExchangeContent")
                                    .AddQueryParam(UrlParams.Id, _dataExchangeId)
                                    .AddQueryParam(UrlParams.Menu, "42")
                                    .AddQueryParam(UrlParams.Mode, "List");

                            // Only module and edu offer values that parse as GUIDs are copied; a
                            // parameter present with an unparsable value is dropped.
                            copyQueryIdParams(_requestUri, new[] {UrlParams.Module, UrlParams.EduOffer}, ref url);
                            url = addMenuParam(url);

                            return InfoLinkHelper.GetLink(url, _requestUri, _applicationPath, _mandator.Id);
                        }
                }
            }
            // Reached when the list is empty or holds only unsupported types; the message lists
            // the requested types.
            throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
        }
    }
}
