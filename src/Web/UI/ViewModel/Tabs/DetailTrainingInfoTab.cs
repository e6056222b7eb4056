/*
 * Describes the training details tab. Its property set extends the training-title set, whose
 * constructor runs first, and adds course unit and main focus wrappers.
 */
using Veldabex.Core.Properties;
namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailTrainingInfoTab : ItemInfoTab
	{
		public DetailTrainingInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TrainingDetails.ascx";
		}

		public class Properties : DetailTrainingTitleInfoTab.Properties
		{
			public Properties()
			{
				CourseUnits = new StringPropertyValue();
				MainFocus = new StringPropertyValue();
			}
			public StringPropertyValue CourseUnits { get; set; }
			public StringPropertyValue MainFocus { get; set; }
		}
	}
}
