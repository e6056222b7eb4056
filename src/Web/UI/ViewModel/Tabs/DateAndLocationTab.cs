/*
 * Describes the single date-and-location tab and its data. The constructor creates only the date
 * and location wrappers; the hotel, trainer, location, room, overnight and contact tables stay
 * null until a caller assigns them.
 */
using System.Data;
using Veldabex.Core.Properties;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
	public class DateAndLocationTab : ItemInfoTab
	{
		public DateAndLocationTab()
		{
			Caption = "LearnerDesktop.Item.InfoPage.ToolTip.DateAndlocationSingular";
			Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\DateAndLocationTab.ascx";
		}

		public class Properties
		{
			public Properties()
			{
				Date = new StringPropertyValue();
				Location = new StringPropertyValue();
			}

			public StringPropertyValue Location { get; set; }
			public StringPropertyValue Date { get; set; }

			public DataTable Hotels { get; set; }

			public DataTable Trainers { get; set; }

			public DataTable Locations { get; set; }

			public DataTable TrainingRooms { get; set; }

			public System.Data.DataTable OvernightDates { get; set; }

			public System.Data.DataTable ContactPersons { get; set; }
		}
	}
}
