/*
 * Describes the bookmarks tab by its caption key and control path, with a visibility check
 * supplied from outside through a static delegate.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class BookmarkItemInfoTab : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public BookmarkItemInfoTab()
		{
			Caption = "LearnerDesktop.Bookmarks.TabTitle";
			Control = "~\\LearnerDesktop\\Content\\Bookmarks.ascx";
		}

		/// <summary>
		/// Short-circuits: when isCurrentVersion is false, Visible is never read, so an unset
		/// delegate throws only for the current version.
		/// </summary>
		public static bool CheckVisibility(bool isCurrentVersion)
		{
			return isCurrentVersion && Visible();
		}
		public static Func<bool> Visible
		{
			get
			{
				if (_checkCondition != null)
				{
					return _checkCondition;
				}

				throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
			}
			set { _checkCondition = value; }
		}
	}
}
