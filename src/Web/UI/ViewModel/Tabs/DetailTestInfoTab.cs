/*
 * Describes the test details tab, whose property set adds question count, thresholds, time limit,
 * execution limit and test type to the shared detail fields.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DetailTestInfoTab : ItemInfoTab
	{
		public DetailTestInfoTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Details";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemDetailsTest.ascx";
		}

		/// <summary>
		/// The base constructor creates the shared wrappers first, and this constructor then
		/// creates each test wrapper so none is null. SummaryResultCalculationMode is a boolean
		/// wrapper, so it holds only a two-way choice.
		/// </summary>
		public class Properties : BaseDetailItemProperties
		{
			public Properties()
			{
				QuestionCount = new IntPropertyValue();
				SummaryResultCalculationMode = new BoolPropertyValue();
				SummaryThreshold = new IntPropertyValue();
				MainSubjectGroupThreshold = new IntPropertyValue();
				OtherSubjectGroupsThreshold = new IntPropertyValue();
				TimeLimit = new IntPropertyValue();
				MaxNumExecutions = new IntPropertyValue();
				TestType = new StringPropertyValue();
			}

			public IntPropertyValue QuestionCount { get; set; }
			public BoolPropertyValue SummaryResultCalculationMode { get; set; }
			public IntPropertyValue SummaryThreshold { get; set; }
			public IntPropertyValue MainSubjectGroupThreshold { get; set; }
			public IntPropertyValue OtherSubjectGroupsThreshold { get; set; }
			public IntPropertyValue TimeLimit { get; set; }
			public IntPropertyValue MaxNumExecutions { get; set; }
			public StringPropertyValue TestType { get; set; }
		}
	}
}
