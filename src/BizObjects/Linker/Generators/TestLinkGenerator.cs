/*
 * Builds links to a test: an info page link, a direct link that autostarts from the info page, or
 * a javascript: call that opens the test player in a window. The constructor validates its input
 * and gathers eduOffer_id and module_id, preferring the request URI's query over the optional
 * parameters. GenerateLink takes the first supported link type in order. The Execute path reads
 * the test's player from the database to pick the classic or React player page, then appends the
 * gathered values. BaseUrl picks the room and builds the TestInfo address used by the Info and
 * Direct paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI;

using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using System.Web;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	[ComVisible(true)]
	public class TestLinkGenerator : BaseLinkGenerator
	{
		private readonly Mandator _mandator;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;
		readonly Guid _testId;
		/// <summary>
		/// Requested link types in priority order; only the first supported one produces a link.
		/// </summary>
		private IReadOnlyList<ItemLinkType> _linkTypes;
		private readonly string _eduOffer_id;
		private readonly string _module_id;
		/// <summary>
		/// Holds the caller's dictionary itself, not a copy, so the removals in the constructor
		/// also change the caller's dictionary.
		/// </summary>
		private readonly Dictionary<string, string> _optionalParams;
		private readonly bool _isEduCatalogRoom;
		/// <summary>
		/// Written into the info URL's ItemType parameter.
		/// </summary>
		private readonly ItemType _itemType;

		/// <summary>
		/// Initializes a new instance of the <see cref="TestLinkGenerator" /> class.
		/// </summary>
		/// <param name="linkSpec">The link spec.</param>
		/// <param name="mandator">The mandator.</param>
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
		public TestLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri, string applicationPath, ItemType itemType, Dictionary<string, string> optionalParams = null)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");

			_testId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
            if (_testId == Guid.Empty) throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a GUID");
			_linkTypes = linkSpec.LinkTypes;
			_mandator = mandator;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
			_optionalParams = optionalParams;
			_isEduCatalogRoom = linkSpec.IsEduCatalogRoom;
			_itemType = itemType;

			// ParseQueryString ignores a leading '?', and a missing key reads as null.
			var queryNameValueCollection = HttpUtility.ParseQueryString(_requestUri.Query);
			if (queryNameValueCollection["eduOffer_id"] != null)
			{
				_eduOffer_id = queryNameValueCollection["eduOffer_id"];
			}

			if (queryNameValueCollection["module_id"] != null)
			{
				_module_id = queryNameValueCollection["module_id"];
			}

			if (optionalParams != null)
			{
				// The optional value is used only when the request query gave no value. The entry
				// is then removed so the optional-parameter loop in GenerateLink does not emit it
				// a second time.
				if (optionalParams.ContainsKey("eduOffer_id") && string.IsNullOrEmpty(_eduOffer_id))
				{
					_eduOffer_id = optionalParams["eduOffer_id"];
					_optionalParams.Remove("eduOffer_id");
				}
				if (optionalParams.ContainsKey("module_id") && string.IsNullOrEmpty(_module_id))
				{
					_module_id = optionalParams["module_id"];
					_optionalParams.Remove("module_id");
				}
			}

		}

		/// <summary>
		/// Generates the link.
		/// </summary>
		/// <returns></returns>
		public override string GenerateLink()
		{
			foreach (var linkType in _linkTypes)
			{
				if (linkType == ItemLinkType.Info)
				{
					return InfoLinkHelper.GetLink(_mandator, BaseUrl, _requestUri, _applicationPath);
				}
				else if (linkType == ItemLinkType.Direct)
				{
					// Use info page to get target.
					string infoLink = LinkBuilder.AddQueryParam(BaseUrl, UrlParams.AutoStart, "1", true);
					// Unlike Info, this adds the mandator ID as a query parameter and uses the
					// GetLink overload that takes the mandator ID instead of the Mandator.
					return InfoLinkHelper.GetLink(LinkBuilder.AddQueryParam(infoLink, UrlParams.MandatorId, _mandator.Id, true), _requestUri, _applicationPath, _mandator.Id);
				}
				else if (linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
				{
					TasPlayer playerId = TasPlayer.Old;
					if (_testId != Guid.Empty)
					{
						// A missing player_id value reads as 0 before the cast to TasPlayer.
						playerId = (TasPlayer) DbUtil.GetColumnValue<int>(BOTests.Select(_testId, _mandator.DefaultLanguageId), "player_id", 0);
					}

					// New and Alternative select the React player page; any other value, including
					// Old, selects the classic page.
					string aspxFilePath = TasPlayer.New == playerId || TasPlayer.Alternative == playerId
								? "~/TasWebPlayers/ReactTasWebPlayer.aspx"
								: "~/TasWebPlayers/TasWebPlayer.aspx";

					string url = InfoLinkHelper.MapPathToRootAbsolute(aspxFilePath, _requestUri, _applicationPath, _mandator.Id);
					url = LinkBuilder.AddQueryParam(url, "test_id", _testId, true);
					url = LinkBuilder.AddQueryParam(url, UrlParams.AutoStart, "0", true);

					// Optional parameters are appended first, then eduOffer_id and module_id, each
					// only when non-empty.
					if (_optionalParams != null)
					{
						foreach (var pair in _optionalParams)
						{
							url = LinkBuilder.AddQueryParam(url, pair.Key, pair.Value, true);
						}
					}
					if (!string.IsNullOrEmpty(_eduOffer_id))
					{
						url = LinkBuilder.AddQueryParam(url, "eduOffer_id", _eduOffer_id, true);
					}
					if (!string.IsNullOrEmpty(_module_id))
					{
						url = LinkBuilder.AddQueryParam(url, "module_id", _module_id, true);
					}

					// The Uri constructor needs an absolute URL. Only its PathAndQuery goes into
					// the window.open call, so the scheme and host are dropped.
					var uri = new Uri(LinkBuilder.AddQueryParam(url, UrlParams.MandatorId, _mandator.Id, true));
					return string.Format("javascript:void({0});",
						LinkBuilder.BuildJsWindowOpenLink(uri.PathAndQuery, "TestPlayer", _mandator.TestStartOptions));
				}
			}

			// Reached only when no entry in _linkTypes is supported, including when the list is
			// empty.
			throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
		}

		/// <summary>
		/// Gets the base URL.
		/// </summary>
		/// <value>
		/// The base URL.
		/// </value>
		private string BaseUrl
		{
			get
			{
				// For example, with Curriculum unavailable the room becomes HomePage, but a
				// catalog-room link specification replaces either choice with EduOffers.
				string room = "Curriculum";
				if (!_mandator.Rooms.IsRoomAvailable("Curriculum"))
				{
					room = "HomePage";
				}

				if (_isEduCatalogRoom)
				{
					room = "EduOffers";
				}
				string url = LinkBuilder.AddQueryParam("~/default.aspx", UrlParams.Room, room, true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.SubRoom, "TestInfo", true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.Item, _testId, true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.ItemType, _itemType.GetHashCode(), true);
				copyQueryIdParams(_requestUri, new[] { UrlParams.Module, UrlParams.EduOffer }, ref url);
				url = addMenuParam(url, _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room)?.Id);
				return url;
			}
		}
	}
}
