/*
 * Describes the video details tab. Its property set adds a learning objective, threshold and
 * current status percentages as doubles, and the seen time as text. The base constructor first
 * creates the shared fields, then this one creates the video wrappers.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailVideoInfoTab : ItemInfoTab
	{
		public DetailVideoInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemDetailsVideo.ascx";
		}

		public class Properties : BaseDetailItemProperties
		{
			public MultilinePropertyValue LearningObjective { get; set; }
			public DoublePropertyValue ThresholdPercentage { get; set; }
			public DoublePropertyValue CurrentStatusPercentage { get; set; }
			public StringPropertyValue VideoSeenTime { get; set; }
			public Properties()
			{
				LearningObjective = new MultilinePropertyValue();
				ThresholdPercentage = new DoublePropertyValue();
				CurrentStatusPercentage = new DoublePropertyValue();
				VideoSeenTime = new StringPropertyValue();
			}
		}
	}
}
