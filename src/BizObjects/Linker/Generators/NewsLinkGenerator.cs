using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Web;

using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a news info item
	/// </summary>
	[ComVisible(true)]
	public class NewsLinkGenerator : BaseLinkGenerator
	{
		readonly Guid _newsId;
		readonly IReadOnlyList<ItemLinkType> _linkTypes;
		readonly Mandator _mandator;
		readonly int _userId;
		readonly Uri _requestUri;
		readonly string _applicationPath;

		/// <summary>
		/// Initializes a new instance of the <see cref="NewsLinkGenerator" /> class.
		/// </summary>
		/// <param name="linkSpec">The link spec.</param>
		/// <param name="mandator">The mandator.</param>
		/// <param name="userId">The user identifier.</param>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="applicationPath">The application path.</param>
		/// <exception cref="System.ArgumentNullException">
		/// linkSpec
		/// or
		/// mandator
		/// or
		/// requestUri
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">linkSpec - Expected object ID to be a GUID</exception>
		public NewsLinkGenerator(LinkSpecification linkSpec, Mandator mandator, int userId, Uri requestUri, string applicationPath)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");
			
			// Only a non-empty GUID is accepted, so message_id is always a real id.
			_newsId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
			if(_newsId == Guid.Empty) throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a GUID");
			
			_linkTypes = linkSpec.LinkTypes;
			_mandator = mandator;
			_userId = userId;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
		}

		/// <summary>
		/// Generates the link.
		/// </summary>
		/// <returns></returns>
		public override string GenerateLink()
		{
			// The link types are not consulted, and every specification yields the news info link.
			return InfoLinkHelper.GetLink(_mandator, BaseUrl, _requestUri, _applicationPath);
		}

		/// <summary>
		/// Gets the base URL.
		/// </summary>
		/// <value>
		/// The base URL.
		/// </value>
		string BaseUrl
		{
			get
			{
				// The room is fixed to "News" instead of coming from GetRoom. The menu lookup
				// below uses the same key so the menu parameter matches.
				string url = LinkBuilder.AddQueryParam("~/Desktop.aspx", UrlParams.Room, "News", true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.SubRoom, "NewsDetails", true);
				url = LinkBuilder.AddQueryParam(url, "message_id", _newsId, true);
				// If there is no News menu entry, addMenuParam receives null.
				url = addMenuParam(url, _mandator.MenuManager.GetMenuEntryByRoomCodeKey("News")?.Id);
				return url;
			}
		}
	}
}
