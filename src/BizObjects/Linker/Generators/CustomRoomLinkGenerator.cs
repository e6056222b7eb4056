using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generator class for room links to a specific room (e.g. from embedded source view)
    /// </summary>
    [ComVisible(true)]
    public class CustomRoomLinkGenerator : BaseLinkGenerator
    {
        private readonly Uri _requestUri;
        private readonly string _applicationPath;
        private readonly string _basePage;
        private string _room;
        private string _subRoom;
        private readonly Guid _mandatorId;

        /// <summary>
        /// Creates a new instance of the <see cref="CustomRoomLinkGenerator"/> class.
        /// </summary>
        /// <param name="requestUri">Requested URI which contains query params in which are maybe used in result URI</param>
        /// <param name="basePage">Base page of generated URL, 'Desktop.aspx' by default</param>
        /// <param name="applicationPath">Base application path</param>
        /// <exception cref="ArgumentNullException"></exception>
        public CustomRoomLinkGenerator(Uri requestUri, Guid mandatorId, string applicationPath, string basePage = "Desktop.aspx")
        {
            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            // An empty applicationPath is rejected with the same exception as a null one.
            if (string.IsNullOrEmpty(applicationPath))
            {
                throw new ArgumentNullException("applicationPath");
            }

            _requestUri = requestUri;
            _applicationPath = applicationPath;
            _basePage = basePage;
            _mandatorId = mandatorId;
        }

        /// <summary>
        /// Sets the Room query parameter.
        /// </summary>
        public string Room
        {
            get
            {
                return _room;
            }
            set
            {
                _room = value;
            }
        }

        /// <summary>
        /// Sets the SubRoom query parameter.
        /// </summary>
        public string SubRoom
        {
            get
            {
                return _subRoom;
            }
            set
            {
                _subRoom = value;
            }
        }

        /// <summary>
        /// Whatever is not set explicitly is copied from the request. Room and SubRoom come from
        /// the properties when non-empty. Menu, edu offer, module and mandator id come from the
        /// request only when Parameters lacks them. Example: Room "Forum" with a request holding
        /// room=News&amp;menu=5 yields room=Forum and menu=5.
        /// </summary>
        public override string GenerateLink()
        {
            string url = string.Format("~/{0}", _basePage);

            List<string> queryWhiteList = new List<string>();

            if (!string.IsNullOrEmpty(Room))
            {
                url = url.AddQueryParam(UrlParams.Room, Room);
            }
            else
            {
                queryWhiteList.Add(UrlParams.Room);
            }

            if (!string.IsNullOrEmpty(SubRoom))
            {
                url = url.AddQueryParam(UrlParams.SubRoom, SubRoom);
            }
            else
            {
                queryWhiteList.Add(UrlParams.SubRoom);
            }

            if (!Parameters.ContainsKey(UrlParams.Menu))
            {
                queryWhiteList.Add(UrlParams.Menu);
            }

            if (!Parameters.ContainsKey(UrlParams.EduOffer))
            {
                queryWhiteList.Add(UrlParams.EduOffer);
            }

            if (!Parameters.ContainsKey(UrlParams.Module))
            {
                queryWhiteList.Add(UrlParams.Module);
            }

            if (!Parameters.ContainsKey(UrlParams.MandatorId))
            {
                queryWhiteList.Add(UrlParams.MandatorId);
            }

            // Explicit parameters go in before the request values, and for the four keys above the
            // whitelist stops both sources from supplying the same key.
            AddParameters(ref url);
            copyQueryParams(_requestUri, queryWhiteList.ToArray(), ref url);

            return InfoLinkHelper.GetLink(url, _requestUri, _applicationPath, _mandatorId);
        }
    }
}
