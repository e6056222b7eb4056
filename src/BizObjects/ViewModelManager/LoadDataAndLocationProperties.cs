/*
 * Turns the agenda rows of one training event into the location and date text of a
 * date-and-location tab, then fills the tab's lists of locations, hotels, overnight dates,
 * trainers, rooms and contact persons. The first agenda row supplies the location and the overall
 * start and end. When both dates are set, the date text is either one overall range or an HTML
 * list with one line per active agenda day. In that list, consecutive timed rows with the same day
 * number merge into one range, which ends at the day's first start time plus the summed durations.
 * The list lookups at the end run whether or not any agenda rows came back.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using static Veldabex.Web.UI.ViewModel.Tabs.DateAndLocationTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDataAndLocationProperties
    {
        /// <summary>
        /// Fills props in place rather than returning a value. localize maps a resource key to its
        /// text and is used only for the o'clock suffix and the restricted-till separator.
        /// </summary>
        public static void Load(Guid id, int userId, Func<string, string> localize, Properties props)
        {
            // A null table skips all location and date handling, but not the list lookups at the
            // end.
            DataTable trainingEvent = BOItems.GetTrainingAgendaEntriesInfo(id);
            if (trainingEvent != null)
            {
                // Location and the overall start and end come from the first row only; the other
                // rows feed only the per-day text through their times, durations, day numbers and
                // active flags.
                DataRow agendaEntry = trainingEvent.Rows[0];
                
                string location = agendaEntry[Columns.LOCATION].ToString();
                // An empty location leaves the property unset.
                if (!string.IsNullOrEmpty(location))
                {
                    props.Location.SetValue(location);
                }

                // Without both dates no date text is set at all, even if the agenda rows carry
                // times.
                if (agendaEntry[Columns.STARTDATE] != DBNull.Value && agendaEntry[Columns.ENDDATE] != DBNull.Value)
                {
                    // These options serve the per-day ranges; the single-range branch below
                    // replaces the separator and clears the suffix.
                    DateRangeFormatOptions formatOptions = new DateRangeFormatOptions
                    {
                        RangeOClockSuffix = localize("LearnerDesktop.ToggleControl.Text.OClock"),
                        ExcludeTimeForSeparateDays = false,
                        ToDateSeparator = " -<br/> "
                    };

                    // Counts active rows without a duration, which are shown as a bare date; a
                    // null active flag counts as inactive here.
                    var activeSingleDates = trainingEvent.AsEnumerable().Count(date => ((date.Field<bool?>(Columns.ACTIVEDAY) != null) && date.Field<bool?>(Columns.ACTIVEDAY).Value) && date.Field<int?>(Columns.DURATION) == null);
                    // Exactly two date-only rows, or a table with a single row, selects one
                    // overall range. For example, one date-only row plus timed rows builds the
                    // per-day list.
                    if (activeSingleDates != 2 && trainingEvent.Rows.Count > 1)
                    {
                        //Building a datetime range from each agenda day entries
                        DateTime? startDateOfRange = CommonHelper.GetDate(agendaEntry[Columns.STARTDATE]);
                        StringBuilder trainingAgenda = new StringBuilder();
                        // Running state for the day being grouped: its summed minutes, its day
                        // number (-1 until the first timed row), its first start time, and an end
                        // time that is reset to null whenever a new day opens.
                        int aggregatedDurationForDay = 0;
                        int previousDayNumber = -1;
                        DateTime? dayStartTime = null;
                        DateTime? dayEndTime = null;

                        foreach (DataRow agendaDaysEntry in trainingEvent.Rows)
                        {
                            // Inactive rows add nothing and do not close the open day.
                            if (CommonHelper.GetBool(agendaDaysEntry[Columns.ACTIVEDAY]))
                            {
                                int? duration = CommonHelper.GetInt(agendaDaysEntry[Columns.DURATION]);
                                // Rows with a duration are timed sessions grouped per day; rows
                                // without one are printed as a bare date.
                                if (duration != null)
                                {
                                    var dayNumber = CommonHelper.GetInt(agendaDaysEntry[Columns.DAYNUMBER]);
                                    // A group closes only when the day number differs from the
                                    // preceding timed row, so rows of one day must be adjacent to
                                    // merge.
                                    if (dayNumber.Value != previousDayNumber)
                                    {
                                        // Skipped for the first timed row, when no day is open
                                        // yet.
                                        if (dayStartTime != null && previousDayNumber > -1)
                                        {
                                            // Example: a day starting at 09:00 with sessions of 90
                                            // and 120 minutes ends at 09:00 plus 210 minutes,
                                            // which is 12:30. Both ends take the first row's start
                                            // date plus the day number in days, with only the hour
                                            // and minute of the times used.
                                            dayEndTime = dayStartTime.Value.AddMinutes(aggregatedDurationForDay);
                                            trainingAgenda.Append(DateRangeFormatter.FormatDateRange(
                                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayStartTime.Value.Hour, dayStartTime.Value.Minute, 0).AddDays(previousDayNumber),
                                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayEndTime.Value.Hour, dayEndTime.Value.Minute, 0).AddDays(previousDayNumber),
                                                    formatOptions));
                                            trainingAgenda.Append(@"<br/>");
                                        }

                                        previousDayNumber = dayNumber.Value;
                                        aggregatedDurationForDay = 0;
                                        // Only the day's first timed row sets its start time;
                                        // later rows of that day add only their minutes.
                                        dayStartTime = CommonHelper.GetDate(agendaDaysEntry[Columns.STARTTIME]).Value;
                                        dayEndTime = null;
                                    }

                                    aggregatedDurationForDay += duration.Value;
                                    // This compares the row reference with the table's final row.
                                    // When that row is timed, its day is emitted here and
                                    // dayEndTime stays set, which stops the block after the loop
                                    // from emitting it again.
                                    if (agendaDaysEntry == trainingEvent.Rows[trainingEvent.Rows.Count - 1]) //last day
                                    {
                                        if (dayStartTime != null)
                                        {
                                            dayEndTime = dayStartTime.Value.AddMinutes(aggregatedDurationForDay);
                                            trainingAgenda.Append(DateRangeFormatter.FormatDateRange(
                                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayStartTime.Value.Hour, dayStartTime.Value.Minute, 0).AddDays(dayNumber.Value),
                                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayEndTime.Value.Hour, dayEndTime.Value.Minute, 0).AddDays(dayNumber.Value),
                                                    formatOptions));
                                            trainingAgenda.Append(@"<br/>");
                                        }
                                    }
                                }
                                else
                                {
                                    var singleDateFormatOptions = new SingleDateFormatOptions();
                                    // The day number is an offset in days from the first row's
                                    // start date; for example, day 2 is two days after it. A
                                    // date-only row does not close an open timed day.
                                    var day = startDateOfRange.Value.AddDays(CommonHelper.GetInt(agendaDaysEntry[Columns.DAYNUMBER]).Value);
                                    trainingAgenda.Append(day.ToString(singleDateFormatOptions.DateFormat)).Append(@"<br/>");
                                }
                            }
                        }

                        // Emits the open day when the final row did not, for example when the last
                        // row is inactive or date-only; that day's range then follows any dates
                        // printed after it.
                        if (dayStartTime != null && dayEndTime == null && previousDayNumber > -1)
                        {
                            dayEndTime = dayStartTime.Value.AddMinutes(aggregatedDurationForDay);
                            trainingAgenda.Append(DateRangeFormatter.FormatDateRange(
                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayStartTime.Value.Hour, dayStartTime.Value.Minute, 0).AddDays(previousDayNumber),
                                    new DateTime(startDateOfRange.Value.Year, startDateOfRange.Value.Month, startDateOfRange.Value.Day, dayEndTime.Value.Hour, dayEndTime.Value.Minute, 0).AddDays(previousDayNumber),
                                    formatOptions));
                            trainingAgenda.Append(@"<br/>");
                        }

                        props.Date.SetValue(trainingAgenda.ToString());
                    }
                    else
                    {
                        // In the single-range branch, the first row's overall start and end are
                        // joined by the localized restricted-till text, without an o'clock suffix.
                        DateTime? startDate = CommonHelper.GetDate(agendaEntry[Columns.STARTDATE]);
                        DateTime? endDate = CommonHelper.GetDate(agendaEntry[Columns.ENDDATE]);

                        formatOptions.ToDateSeparator = $@" {localize("LearnerDesktop.ToggleControl.Text.RestrictedTill")} ";
                        formatOptions.RangeOClockSuffix = string.Empty;
                        props.Date.SetValue(DateRangeFormatter.FormatDateRange(startDate, endDate, formatOptions));
                    }
                }
            }

            // These assignments run on every call and replace the list properties each time.
            props.Locations = BOTrainingLocations.GetTrainingLocationsForTrainingEvent(id);
            props.Hotels = BOHotels.GetHotelsForTrainingEvent(id, userId);
            props.OvernightDates = BOHotels.GetOvernightDateForTrainingUser(id, userId);
            props.Trainers = BOTrainers.SelectForTrainingAndUser(id, userId, false);
            props.TrainingRooms = BOTrainingLocations.GetRoomsForTraining(id);
            props.ContactPersons = BOTraining.GetContactPersons(id);
        }

        /// <summary>
        /// Column names of the agenda table returned for the event.
        /// </summary>
        internal static class Columns
        {
            public const string STARTDATE = "startDate";
            public const string ENDDATE = "endDate";
            public const string LOCATION = "location";
            public const string STARTTIME = "startTime";
            public const string DURATION = "duration";
            public const string DAYNUMBER = "dayNumber";
            public const string ACTIVEDAY = "active";
        }
    }
}
