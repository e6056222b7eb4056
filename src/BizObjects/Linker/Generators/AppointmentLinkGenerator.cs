/*
 * Builds the learner desktop link to one appointment's details page. The constructor validates its
 * inputs, requires a non-empty appointment GUID, and copies the optional module_id and expired
 * values from the current request's query string. GenerateLink adds the mandator's Appointments
 * menu entry when one exists, then adds those carried-over values before handing the URL to
 * InfoLinkHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Generatorclass for internal appointment links.
    /// </summary>
    [ComVisible(true)]
    public class AppointmentLinkGenerator : BaseLinkGenerator
    {
        private readonly Guid _appointmentId;
        private readonly IReadOnlyList<ItemLinkType> _linkTypes;
        private readonly Mandator _mandator;
        private readonly int _userId;
        private readonly Uri _requestUri;
        private readonly string _applicationPath;
        private readonly Guid? _moduleId;
        private readonly bool? _expired;

        public AppointmentLinkGenerator(LinkSpecification linkSpec, Mandator mandator, int userId, Uri requestUri, string applicationPath)
            : base(linkSpec)
        {
            if (linkSpec == null)
            {
                throw new ArgumentNullException("linkSpec");
            }

            if (mandator == null)
            {
                throw new ArgumentNullException("mandator");
            }

            if (requestUri == null)
            {
                throw new ArgumentNullException("requestUri");
            }

            _appointmentId = linkSpec.LinkedObjectId.GetGuid();
            // An object ID whose GetGuid result is Guid.Empty is rejected with
            // ArgumentOutOfRangeException instead of producing a link to an empty id.
            if (_appointmentId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a GUID");
            }

            _linkTypes = linkSpec.LinkTypes;
            _mandator = mandator;
            _userId = userId;
            _requestUri = requestUri;
            _applicationPath = applicationPath;

            var query = HttpUtility.ParseQueryString(_requestUri.Query);
            // Guid.Parse throws a FormatException when module_id is present but is not a GUID, so
            // a malformed request query makes construction fail. When the key is absent, _moduleId
            // stays null and no module parameter is added later.
            if (query.AllKeys.Contains("module_id"))
            {
                _moduleId = Guid.Parse(query["module_id"]);
            }
            if (query.AllKeys.Contains("expired"))
            {
                _expired = query["expired"].GetBool();
            }
        }

        public override string GenerateLink()
        {
            var url = BaseUrl;
            // The menu id comes from the mandator's Appointments menu entry; if the mandator has
            // no such entry, this step adds nothing.
            var entry = _mandator.MenuManager.GetMenuEntryByRoomCodeKey("Appointments");
            if (entry != null)
            {
                url = url.AddQueryParam(UrlParams.Menu, entry.Id);
            }

            // Both optional values are appended only when they were found in the request. For
            // example, a request carrying module_id passes the same GUID on as the module
            // parameter, while a request without it yields a link with no module parameter.
            if (_moduleId != null)
            {
                url = url.AddQueryParam(UrlParams.Module, _moduleId.Value.ToString());
            }
            if (_expired != null)
            {
                url = url.AddQueryParam("expired", _expired.Value);
            }

            return InfoLinkHelper.GetLink(_mandator, url, _requestUri, _applicationPath);
        }

        private string BaseUrl
        {
            get
            {
                var url = "~/Desktop.aspx".AddQueryParam(UrlParams.Room, "Appointments");
                url = url.AddQueryParam(UrlParams.SubRoom, "AppointmentDetails");
                url = url.AddQueryParam("AppointmentGuid", _appointmentId);

                return addMenuParam(url);
            }
        }
    }
}
