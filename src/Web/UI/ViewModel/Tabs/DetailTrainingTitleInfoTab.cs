/*
 * Describes the training-title details tab and a property set of text, trainer and type wrappers,
 * which the training details tab also inherits.
 */
using Veldabex.Core.Enums;
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailTrainingTitleInfoTab : ItemInfoTab
	{
		public DetailTrainingTitleInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TrainingTitleDetails.ascx";
		}

		/// <summary>
		/// This set does not derive from BaseDetailItemProperties: it declares its own TrainerInfo
		/// and has no TutorInfo or CodeKey. The constructor creates every wrapper, so derived sets
		/// start with none null.
		/// </summary>
		public class Properties
		{
			public Properties()

			{
				TargetBenefit = new StringPropertyValue();
				Contents = new StringPropertyValue();
				Referents = new StringPropertyValue();
				Target = new StringPropertyValue();
				CancellationPolicy = new StringPropertyValue();
				Requirements = new StringPropertyValue();
				TrainerInfo = new MultilinePropertyValue();
				Tag = new StringPropertyValue();
				Participants = new StringPropertyValue();
				ParticipantCount = new StringPropertyValue();
				Approach = new StringPropertyValue();
				// TrainingType is the only numeric wrapper here; cancellation policy and
				// requirements are text in this set.
				TrainingType = new IntPropertyValue();
			}
			public StringPropertyValue TargetBenefit { get; set; }
			public StringPropertyValue Contents { get; set; }
			public StringPropertyValue Target { get; set; }
			public StringPropertyValue Referents { get; set; }
			public MultilinePropertyValue TrainerInfo { get; set; }
			public StringPropertyValue Tag { get; set; }
			public StringPropertyValue Participants { get; set; }
			public StringPropertyValue ParticipantCount { get; set; }
			public StringPropertyValue Approach { get; set; }
			public IntPropertyValue TrainingType { get; set; }
			public StringPropertyValue CancellationPolicy { get; set; }
			public StringPropertyValue Requirements { get; set; }
		}
	}
}
