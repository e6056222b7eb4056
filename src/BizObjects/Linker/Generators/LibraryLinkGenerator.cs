/*
 * Builds a javascript: link that opens a library file in a new browser window. GenerateLink loads
 * the user and looks up the library row. It escapes each directory segment and the file name and
 * places them under the user's material folder URL, returning an empty string when no row is
 * found.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;

using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to an library item
	/// </summary>
	[ComVisible(true)]
	public class LibraryLinkGenerator : BaseLinkGenerator
	{
		readonly Guid _libraryId;
		readonly Mandator _mandator;
		readonly int _userId;
		private readonly Uri _requestUri;

		public LibraryLinkGenerator(LinkSpecification linkSpec, Mandator mandator, int userId, Uri requestUri)
			: base(linkSpec)
		{
			_mandator = mandator;
			_userId = userId;
			_requestUri = requestUri;
			
			_libraryId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
		}

		public override string GenerateLink()
		{
			string link = string.Empty;

			var user = AppUser.Get(_userId, false);
			string urlRoot = BOLibrary.GetMaterialFolderAsUrl(BOLibrary.LibraryType.Library, user, _requestUri.Host);
			string title = user.ResourceString("LearnerDesktop.Navigation.DocumentsAndMedia.Popup.Title");

			// A null row leaves the empty string set above as the result, instead of throwing.
			DataRow row = BOLibrary.SelectSingle(_libraryId, user);
			if (row != null)
			{
				var locationInfo = new BOLibrary.LocationInfo(row["href"].ToString());
				string directory = string.Empty;
				foreach (string item in locationInfo.Directory)
				{
					// Each segment is escaped on its own so the "/" separators stay literal. For
					// example, directories ["a b","c"] and file "x.pdf" give urlRoot +
					// "a%20b/c/x.pdf".
					directory += $"{Uri.EscapeDataString(item)}/";
				}

				string url = $"{urlRoot}{directory}{Uri.EscapeDataString(locationInfo.File)}";

				// The HTML-encoded title is passed as the second window.open argument, which is
				// the window name.
				link = string.Format("javascript:window.open('{0}','{1}','status=0,toolbar=1,menubar=1,location=0,resizable=1,scrollbars=1');void(0);",
					url,
					HttpUtility.HtmlEncode(title));
			}

			return link;
		}
	}
}
