/*
 * Describes the costs tab: its caption key, the control that renders it, and a nested Properties
 * set whose constructor creates the cost, cancellation and prerequisite wrappers so none starts
 * null.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class CostsTab : ItemInfoTab
	{
		public CostsTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.ToolTip.Cost";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\Costs.ascx";
		}

		public class Properties
		{
			public Properties()
			{
				Costs = new StringPropertyValue();
				Cancelation = new MultilinePropertyValue();
				Prerequisites = new MultilinePropertyValue();
			}

			public StringPropertyValue Costs { get; set; }
			public MultilinePropertyValue Cancelation { get; set; }
			public MultilinePropertyValue Prerequisites { get; set; }
		}
	}
}
