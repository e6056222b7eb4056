/*
 * Describes the date-and-location tab for a training title, with a property set holding ids,
 * dates, place, seats, deadlines and option flags for an event. Its constructor creates every
 * wrapper, so no property starts null.
 */
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DateAndLocationTrainingTitleTab : ItemInfoTab
	{
		public DateAndLocationTrainingTitleTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.ToolTip.DateAndlocation";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\DateAndLocationTrainingTitle.ascx";
		}

		public class Properties
		{
			public Properties()
			{
				ItemId = new GuidPropertyValue();
				TrainingTitleId = new GuidPropertyValue();
				ModuleId = new GuidPropertyValue();
				Title = new StringPropertyValue();
				StartDate =new DateTimePropertyValue();
				EndDate = new DateTimePropertyValue();
				// Location and Hotel are the only wrappers here that get label resource keys; the
				// rest carry no label.
				Location = new StringPropertyValue()
					{Label = new PropertyValue<string, string>.Resources("LearnerDesktop.TrainingInfo.Location")};
				Hotel = new StringPropertyValue()
					{Label = new PropertyValue<string, string>.Resources("LearnerDesktop.TrainingInfo.Hotel")};
				EducationTime = new IntPropertyValue();
				TrainingEventUserStatus = new StringPropertyValue();
				// Seat and wait list figures are three independent integer wrappers; none is
				// derived from another here.
				FreeSeatsCount = new IntPropertyValue();
				WaitListCount = new IntPropertyValue();
				FreeWaitListCount = new IntPropertyValue();
				NavigationUrl = new StringPropertyValue();
				LatestCancelation = new DateTimePropertyValue();
				LatestBookingDate = new DateTimePropertyValue();
				HasOvernightInformation = new BoolPropertyValue();
				OvernightOption = new IntPropertyValue();
				// CancellationPolicy and Requirements are flags here, whereas the training-title
				// detail set holds them as text.
				CancellationPolicy = new BoolPropertyValue();
				Requirements = new BoolPropertyValue();
				IsExpectationMandatory = new BoolPropertyValue();
				Expectations = new StringPropertyValue();
			}

			/// <summary>
			/// ItemId, TrainingTitleId and ModuleId are separate Guid wrappers, so one set can
			/// carry all three identifiers at once.
			/// </summary>
			public GuidPropertyValue ItemId { get; set; }

			public GuidPropertyValue TrainingTitleId { get; set; }

			public GuidPropertyValue ModuleId { get; set; }

			public StringPropertyValue Title { get; set; }

			public DateTimePropertyValue StartDate { get; set; }

			public DateTimePropertyValue EndDate { get; set; }

			public StringPropertyValue Location { get; set; }

			public StringPropertyValue Hotel { get; set; }

			public IntPropertyValue EducationTime { get; set; }

			public StringPropertyValue TrainingEventUserStatus { get; set; }

			public IntPropertyValue FreeSeatsCount { get; set; }

			public IntPropertyValue WaitListCount { get; set; }

			public IntPropertyValue FreeWaitListCount { get; set; }

			public StringPropertyValue NavigationUrl { get; set; }

			public DateTimePropertyValue LatestCancelation { get; set; }
			public DateTimePropertyValue LatestBookingDate { get; set; }

			public BoolPropertyValue HasOvernightInformation { get; set; }

			public IntPropertyValue OvernightOption { get; set; }

			public BoolPropertyValue CancellationPolicy { get; set; }

			public BoolPropertyValue Requirements { get; set; }

			public BoolPropertyValue IsExpectationMandatory { get; set; }

			public StringPropertyValue Expectations { get; set; }
		}
	}
}
