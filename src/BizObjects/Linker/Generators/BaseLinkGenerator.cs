using System;
using Veldabex.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker.Generators
{
    /// <summary>
    /// Abstract base class for generating links.
    /// </summary>
    [ComVisible(true)]
    public abstract class BaseLinkGenerator : ILinkGenerator
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private readonly int? _menu;

        protected readonly bool _isEduCatalogRoom;
        protected readonly bool _isEduHistoryRoom;

        /// <summary>
        /// Leaves the menu null and both room flags false, so GetRoom returns "Curriculum" and
        /// addMenuParam can only use its fallback.
        /// </summary>
        public BaseLinkGenerator()
        {
            _menu = null;
        }

        public BaseLinkGenerator(LinkSpecification linkSpec)
        {
            _menu = linkSpec.Menu;
            _isEduCatalogRoom = linkSpec.IsEduCatalogRoom;
            _isEduHistoryRoom = linkSpec.IsEduHistoryRoom;
        }

        public abstract string GenerateLink();

        /// <summary>
        /// The default overload reports no options; overrides can supply them.
        /// </summary>
        public virtual string GenerateLink(out LinkOptions linkOptions)
        {
            linkOptions = null;
            return GenerateLink();
        }

        /// <summary>
        /// One mutable dictionary per generator; whatever callers put in is appended by
        /// AddParameters.
        /// </summary>
        public Dictionary<string, string> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Adds 'menu' query param with the '_menu' id. If _menu is null, uses fallback menu param. If both are null, no menu param added.
        /// </summary>
        /// <param name="baseUrl">baseUrl to add query param to</param>
        /// <param name="fallback">fallback value used if _menu is null</param>
        /// <returns>updated baseUrl</returns>
        public string addMenuParam(string baseUrl, int? fallback = null)
        {
            // The spec's menu always wins over the fallback; e.g. _menu 7 and fallback 3 gives
            // menu=7.
            if (_menu != null)
            {
                 baseUrl = baseUrl.AddQueryParam(UrlParams.Menu, _menu);
            }
            else if (fallback != null)
            {
                baseUrl = baseUrl.AddQueryParam(UrlParams.Menu, fallback);
            }
            return baseUrl;
        }

        /// <summary>
        /// Checks request URL for query parameters with the specified names.
        /// If found, queryParam with belonging value is added to url.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="paramNames"></param>
        /// <param name="url"></param>
        public static void copyQueryIdParams(Uri requestUri, string[] paramNames, ref string url)
        {
            var model = HttpUtility.ParseQueryString(requestUri.Query);
            Guid? id = null;
            foreach (string paramName in paramNames)
            {
                if (model.AllKeys.Contains(paramName))
                {
                    // Only values for which GetGuidNullable yields a GUID are copied; other values
                    // are dropped.
                    id = model[paramName].GetGuidNullable();
                    if (id.HasValue)
                    {
                        url = url.AddQueryParam(paramName, id);
                    }
                }
            }
        }

        /// <summary>
        /// Appends all key-value-pairs in base class' Parameter property to baseUrl.
        /// </summary>
        /// <param name="baseUrl"></param>
        public void AddParameters(ref string baseUrl)
        {
            // Keys are appended in the dictionary's enumeration order.
            foreach (var parameter in Parameters)
            {
                baseUrl = baseUrl.AddQueryParam(parameter.Key, parameter.Value.ToString());
            }
        }

        /// <summary>
        /// Checks request URL for query parameters with the specified names. 
        /// If found, queryParam with belonging value is added to url.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="paramNames"></param>
        /// <param name="url"></param>
        public static void copyQueryParams(Uri requestUri, string[] paramNames, ref string url)
        {
            var model = HttpUtility.ParseQueryString(requestUri.Query);
            foreach (string paramName in paramNames)
            {
                if (model.AllKeys.Contains(paramName))
                {
                    // Unlike copyQueryIdParams, the raw value is copied without any format check.
                    url = url.AddQueryParam(paramName, model[paramName].ToString());
                }
            }
        }

        /// <summary>
        /// Catalog takes precedence over history when both flags are set; with neither set the room
        /// is "Curriculum".
        /// </summary>
        protected string GetRoom()
        {
            if (_isEduCatalogRoom)
            {
                return "EduOffers";
            }

            if (_isEduHistoryRoom)
            {
                return "EducationalHistory";
            }

            return "Curriculum";
        }
    }
}
