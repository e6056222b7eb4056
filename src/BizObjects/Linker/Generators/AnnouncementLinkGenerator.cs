/*
 * Builds the learner desktop link to one announcement. The constructor reads the entry GUID from
 * the link specification and picks the sub-room once. GenerateLink then assembles a Desktop.aspx
 * URL with room, sub-room, entry id and the spec's menu, and passes it to InfoLinkHelper together
 * with the mandator, request URI and application path.
 */
using System;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generatorclass for internal announcement links.
    /// </summary>
    [ComVisible(true)]
    public class AnnouncementLinkGenerator : BaseLinkGenerator
    {
        private readonly Guid _entryId;
        private readonly Mandator _mandator;
        private readonly int _userId;
        private readonly Uri _requestUri;
        private readonly string _subRoom;
        private readonly string _applicationPath;

        public AnnouncementLinkGenerator(LinkSpecification linkSpec, Mandator mandator, int userId, Uri requestUri, string applicationPath)
            : base(linkSpec)
        {
            _mandator = mandator;
            _userId = userId;
            _requestUri = requestUri;
            _applicationPath = applicationPath;
            _entryId = linkSpec.LinkedObjectId.GetGuid();
            // Messages whose type is TargetGroup open in the targeted sub-room; every other
            // message type falls back to the common sub-room.
            if (BOMessages.GetMessageType(_entryId) == BODependencies.DependencyTypeId.TargetGroup)
            {
                _subRoom = "AnnouncementsTargeted";
            }
            else
            {
                _subRoom = "AnnouncementsCommon";
            }
        }

        public override string GenerateLink()
        {
            return InfoLinkHelper.GetLink(_mandator, BaseUrl, _requestUri, _applicationPath);
        }

        private string BaseUrl
        {
            get
            {
                var url = "~/Desktop.aspx".AddQueryParam(UrlParams.Room, "Announcements");
                url = url.AddQueryParam(UrlParams.SubRoom, _subRoom);
                url = url.AddQueryParam("entryId", _entryId);

                return addMenuParam(url);
            }
        }
    }
}
