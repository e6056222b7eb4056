/*
 * Describes the theme details tab; its property set adds a multiline learning objective to the
 * shared detail fields, each created in its constructor.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailThemeInfoTab : ItemInfoTab
	{
		public DetailThemeInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemDetailsTheme.ascx";
		}

		public class Properties : BaseDetailItemProperties
		{
			public Properties()
			{
				LearningObjective = new MultilinePropertyValue();
			}
			public MultilinePropertyValue LearningObjective { get; set; }
		}
	}
}
