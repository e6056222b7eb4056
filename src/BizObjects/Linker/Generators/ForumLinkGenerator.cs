/*
 * Builds a link to a forum page, and every supported link type yields the same URL. The
 * constructor stores the forum GUID. GenerateLink assembles the Desktop.aspx query, hands module
 * and edu offer keys to copyQueryIdParams, and finishes through the InfoLinkHelper.GetLink
 * overload that takes the mandator id.
 */
using System;
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generate a link for an item of type forum
	/// </summary>
	public class ForumLinkGenerator : BaseLinkGenerator
	{
		private readonly Guid _forumId;
		private readonly IReadOnlyList<ItemLinkType> _linkTypes;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;
		private readonly Mandator _mandator;

		public ForumLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri,
			string applicationPath)
			: base(linkSpec)
		{
			if (linkSpec == null)
			{
				throw new ArgumentNullException(nameof(linkSpec));
			}

			if (requestUri == null)
			{
				throw new ArgumentNullException(nameof(requestUri));
			}
			_forumId = linkSpec.LinkedObjectId.GetGuid();
			if (_forumId == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException(nameof(linkSpec), "Expected object ID to be a non empty GUID");
			}

			_linkTypes = linkSpec.LinkTypes;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
			_mandator = mandator;
		}

		public override string GenerateLink()
		{
			foreach (var linkType in _linkTypes)
			{
				// Info, Direct, Execute and ExecuteNew are treated alike, so the first of them in
				// the list decides. The Menu value and the NoBack and forward flags are constants
				// here, not looked up from the room.
				if (linkType == ItemLinkType.Info || linkType == ItemLinkType.Direct || linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
				{
					var link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/Desktop.aspx", UrlParams.Room, "Forums"), UrlParams.SubRoom, "Forum"), UrlParams.Id, _forumId), UrlParams.Menu, "41"), UrlParams.NoBack, true), "forward", 1);
					copyQueryIdParams(_requestUri, new string[] { UrlParams.Module, UrlParams.EduOffer}, ref link);
					// addMenuParam gets null because no menu entry is looked up for this room.
					link = addMenuParam(link, null);
					return InfoLinkHelper.GetLink(link, _requestUri, _applicationPath, _mandator.Id);					
				}
			}

			throw new NotImplementedException("None of the requested ItemLinkTypes '" + string.Join(", ", _linkTypes) + "' are supported.");
		}
	}
}
