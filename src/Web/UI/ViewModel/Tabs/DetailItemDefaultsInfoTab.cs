/*
 * Describes the default details tab for items. Visibility comes from a static delegate shared by
 * every instance; Visible throws until it is assigned, so set it before first use.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailItemDefaultsInfoTab : ItemInfoTab
	{
		private static Func<bool> _checkCondition;

		public DetailItemDefaultsInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemDetails.ascx";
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
