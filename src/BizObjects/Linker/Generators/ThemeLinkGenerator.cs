/*
 * Builds links to a theme. Info and Direct produce a LearningProgramInfo page URL, with Direct
 * adding auto-start. Execute types produce a JavaScript OpenThemeWindow call that ExecuteLink
 * builds from the theme row, the WBT player and its start options. ExecuteLink also stores the
 * start URL and player options in fields that GenerateLink(out) returns in LinkOptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Configuration;
using Veldabex.Core.Configuration;
using System.Web;
using WELRODOR.Utils;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Core.Enums;
using Veldabex.Web.UI;
using Veldabex.DataAccess;


namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generate a link to a theme.
	/// </summary>
	public class ThemeLinkGenerator : BaseLinkGenerator
	{
		/// <summary>
		/// Filled by ExecuteLink and empty until it runs; GenerateLink(out) uses the empty value to
		/// decide whether it must still run.
		/// </summary>
		private string execUrl = "";
		private string execParams = "";

		private readonly IReadOnlyList<ItemLinkType> _linkTypes;
		private readonly Mandator _mandator;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;
		private readonly Guid _themeId;
		private readonly int _current_user_id;

		public ThemeLinkGenerator(LinkSpecification linkSpecification, Mandator mandator, Uri requestUri,
			string applicationPath, int current_user_id)
			: base(linkSpecification)
		{
			if (linkSpecification == null)
			{
				throw new ArgumentNullException(nameof(linkSpecification));
			}

			if (mandator == null)
			{
				throw new ArgumentNullException(nameof(mandator));
			}

			if (requestUri == null)
			{
				throw new ArgumentNullException(nameof(requestUri));
			}

			_themeId = linkSpecification.LinkedObjectId.GetGuid();
			if (this._themeId == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException(nameof(linkSpecification), "Expected object ID to be a GUID");
			}

			this._linkTypes = linkSpecification.LinkTypes;
			this._mandator = mandator;
			this._requestUri = requestUri;
			this._applicationPath = applicationPath;
			this._current_user_id = current_user_id;
		}

		public override string GenerateLink()
		{
			foreach (ItemLinkType linkType in this._linkTypes)
			{
				if (linkType == ItemLinkType.Info)
				{
					return InfoLinkHelper.GetLink(mandator : this._mandator, linkUrl : BaseUrl(), requestUri: this._requestUri, applicationUrl : this._applicationPath);
				}
				else if (linkType == ItemLinkType.Direct)
				{
					// Direct differs from Info only by the added AutoStart=1.
					return InfoLinkHelper.GetLink(mandator: this._mandator, linkUrl: LinkBuilder.AddQueryParam(BaseUrl(), UrlParams.AutoStart, "1"), requestUri: this._requestUri, applicationUrl: this._applicationPath);
				}
				else if (linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
				{
					// Execute and ExecuteNew are handled the same way, and each pass through here
					// reads the theme row again via ExecuteLink.
					return String.Format("javascript:void({0});void(0);", ExecuteLink(this._current_user_id));
				}
			}

			throw new NotImplementedException("None of the requested ItemLinkTypes '" + String.Join(", ", this._linkTypes) + "' are supported.");
		}


		public override string GenerateLink(out LinkOptions linkOptions)
		{
			// GenerateLink runs first. If it took the Execute path, execUrl is already set and the
			// lookup is not repeated. After Info or Direct, ExecuteLink is called only to fill
			// execUrl and execParams and its script is discarded, so LinkOptions carries start
			// data whichever link came back.
			string url = GenerateLink();
			if (execUrl == "")
			{
				ExecuteLink(this._current_user_id);
			}
			linkOptions = new LinkOptions() { ExecParams = new string[] { execUrl, execParams } };
			return url;
		}

		private string BaseUrl()
		{
			string room = GetRoom();
			var link = LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam(LinkBuilder.AddQueryParam("~/default.aspx", UrlParams.Room, room), UrlParams.SubRoom, "LearningProgramInfo"), UrlParams.Item, this._themeId);
			link = LinkBuilder.AddQueryParam(link, UrlParams.ItemType, ItemType.Theme.GetHashCode());

			copyQueryIdParams(_requestUri, new string[] { UrlParams.Module, UrlParams.EduOffer}, ref link);

			MenuEntry menuItem = _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room);
			link = addMenuParam(link, (menuItem != null ? (int?)menuItem.Id : null));
			return link;
		}

		private string ExecuteLink(int current_user_id)
		{
			// The row supplies player_id, themeWidth and themeHeight, each read with a null
			// default.
			DataRow aLogin = BOTheme.SelectByID(_themeId, current_user_id);

			WbtPlayer wbtPlayer = WbtPlayerManager.GetWbtPlayerForMandatorAndTheme(mandator: this._mandator, currentUserId: current_user_id, courseId: null, playerIDString: DbUtil.GetColumnValue(aLogin, "player_id", default(String)));

			this.execUrl = WbtPlayerManager.GetStartCourseURL(mandator: this._mandator, themeId: this._themeId, requestUri: this._requestUri, applicationPath: this._applicationPath, currentUserId: this._current_user_id);
			this.execParams = WbtPlayerManager.GetFormattedPlayerStartOptions(playerDefinition: wbtPlayer, themeWidth: DbUtil.GetColumnValue(aLogin, "themeWidth", default(Nullable<int>)), themeHeight: DbUtil.GetColumnValue(aLogin, "themeHeight", default(Nullable<int>)));

			// Single quotes in the start URL are backslash-escaped so the URL stays inside the
			// quoted JavaScript argument; for example, a'b becomes a\'b.
			return String.Format("OpenThemeWindow('{0}', '{1}')", execUrl.Replace("'", "\\'"), execParams);
		}
	}
}
