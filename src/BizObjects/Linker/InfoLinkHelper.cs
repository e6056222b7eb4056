using System;
using System.Runtime.InteropServices;
using System.Web;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Generates links appropriate for the current <see cref="Veldabex.BizObjects.Mandator"/>
	/// </summary>
	[ComVisible(true)]
	public static class InfoLinkHelper
	{
		/// <summary>
		/// Generates a link as required
		/// </summary>
		public static string GetLink(Mandator mandator, string linkUrl, Uri requestUri, string applicationUrl)
		{
			// Force the request to a specific iteration - the iteration of the current request or Zero
			// Force the menu tree - the tree of the current request or the default
			string url = LinkBuilder.AddQueryParam(linkUrl, "forward", 1);

			// The checks look at the incoming linkUrl, so a menu or iteration value already in the
			// link wins. The current request's value is only added when the link has none.
			if (!linkUrl.Contains(UrlParams.Menu + "="))
			{
				url = LinkBuilder.AddQueryParam(url, UrlParams.Menu, CurrentMenuEntry(mandator, requestUri).Id);
			}

			if (!linkUrl.Contains(UrlParams.Iteration + "="))
			{
				url = LinkBuilder.AddQueryParam(url, UrlParams.Iteration, CurrentIteration(requestUri));
			}

			return MapPathToRootAbsolute(url, requestUri, applicationUrl, mandator.Id);
		}

		/// <summary>
		/// Generates a link with an explicit admin/learner Mandator Id
		/// </summary>
		public static string GetLink(string baseUrl, Uri requestUrl, string applicationPath, Guid? mandatorId)
		{
			// Force the request to a specific iteration - the iteration of the current request or Zero
			return MapPathToRootAbsolute(LinkBuilder.AddQueryParam(baseUrl, UrlParams.Iteration, CurrentIteration(requestUrl)), 
			  requestUrl, applicationPath, mandatorId);
		}

		private static MenuEntry CurrentMenuEntry(Mandator mandator, Uri requestUrl)
		{
			int requestTreeId = -1;
			// TryParse leaves 0 when the parameter is missing or not numeric, overwriting the -1.
			// Only a positive id selects a tree; anything else falls back to the default home
			// menu.
			int.TryParse(HttpUtility.ParseQueryString(requestUrl.Query)[UrlParams.Menu], out requestTreeId);

			return (requestTreeId > 0) ? mandator.MenuManager[requestTreeId] : mandator.MenuManager.GetHomeByType(MenuManager.RootType.Default);
		}

		private static int CurrentIteration(Uri requestUrl)
		{
			int currentRootId = 0;
			// A missing or invalid iteration becomes 0. For example, "?iteration=abc" gives 0.
			if (!int.TryParse(HttpUtility.ParseQueryString(requestUrl.Query)[UrlParams.Iteration], out currentRootId))
			{
                currentRootId = 0;
			}

			return currentRootId;
		}

		/// <summary>
		/// Applicaiton path can be injected via the property <see cref=" System.Web.HttpRequest.ApplicationPath"/>
		/// </summary>
		/// <param name="mandatorId">The current selected mandator id</param>
		public static string MapPathToRootAbsolute(string url, Uri requestUrl, string applicationPath, Guid? mandatorId)
		{
            // Always pass the mandator id to WebRedirector, because it sets the cookie
            if (mandatorId.HasValue)
            {
                // This is added before the early returns, so relative and absolute urls also carry
                // the mandator id.
                url = LinkBuilder.AddQueryParam(url, UrlParams.MandatorId, mandatorId.Value);
            }

            // Root-relative and dot-relative urls are returned without a host.
            if (url.StartsWith("/") || url.StartsWith("."))
			{
				return url;
			}

			url = url.Replace("~", applicationPath);

			// After '~' is expanded, any ':' marks the url as absolute, and it is returned
			// unchanged. Otherwise leading slashes are stripped so exactly one separator follows
			// the host.
			if (url.IndexOf(":") < 0)
			{
				while (url.StartsWith("/"))
				{
					url = url.Substring(1);
				}
			}
			else
			{
				return url;
			}

			// Removes the port details for default ports - port parsed as string to prevent display of ":80" as uri part
			Uri redirector = requestUrl.Port == 80 ? new Uri(requestUrl.Scheme + "://" + requestUrl.Host + "/" + url) : new Uri(requestUrl.Scheme + "://" + requestUrl.Host + ":" + requestUrl.Port + "/" + url);


			return redirector.ToString();
		}

	}
}
