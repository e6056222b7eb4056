/*
 * Builds one date-and-location entry per training event returned for a training title and appends
 * each entry to the caller's list. Row columns are copied onto the new entry only when they are
 * not null, and hotel names come from a separate lookup per event. Both deadlines pass through the
 * same date helper. Some columns are read only when the query result actually contains them, so
 * the same code handles result tables with and without those columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using WELRODOR.Utils;
using static Veldabex.Web.UI.ViewModel.Tabs.DateAndLocationTrainingTitleTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadDateAndLocationTrainingTitleProperties
    {
        /// <summary>
        /// Appends to props rather than replacing it, so entries already in the list stay.
        /// hidePastEvents and moduleId go to the query; mandatorOvernightOptions goes only to the
        /// overnight option lookup.
        /// </summary>
        public static void Load(Guid mandatorId, Guid id, int userId, Guid? moduleId, List<BOTraining.OvernightOption> mandatorOvernightOptions, List<Properties> props, bool? hidePastEvents = true)
        {
            // Each returned row is one training event of the title; a table with no rows adds
            // nothing.
            DataTable trainings = BOTraining.GetTrainingsForTrainingTitle(mandatorId, false, id, userId, hidePastEvents, moduleId);
            foreach (DataRow item in trainings.Rows)
            {
                // A fresh entry for each row; any property whose column is null stays unset.
                Properties p = new Properties();

                if (item[Columns.ItemId] != DBNull.Value)
                {
                    p.ItemId.SetValue(CommonHelper.GetGuid(item[Columns.ItemId]));
                }

                if (item[Columns.Title] != DBNull.Value)
                {
                    p.Title.SetValue(item[Columns.Title].ToString());
                }

                if (item[Columns.StartDate] != DBNull.Value)
                {
                    p.StartDate.SetValue(CommonHelper.GetDate(item[Columns.StartDate]));
                }

                if (item[Columns.EndDate] != DBNull.Value)
                {
                    p.EndDate.SetValue(CommonHelper.GetDate(item[Columns.EndDate]));
                }

                if (item[Columns.Location] != DBNull.Value)
                {
                    p.Location.SetValue(item[Columns.Location].ToString());
                }

                StringBuilder hotelNames = new StringBuilder();

                //add hotel
                DataTable availableHotels = BOHotels.GetHotelsForTrainingEvent(CommonHelper.GetGuid(item[Columns.TrainingId]), null);
                for (int i = 0; i < availableHotels.Rows.Count; i++)
                {
                    // The learner-facing title wins; the hotel name is used when that title is
                    // empty or whitespace only.
                    var hotelName = !string.IsNullOrWhiteSpace(availableHotels.Rows[i][Columns.TitleForLearners].ToString())
                        ? availableHotels.Rows[i][Columns.TitleForLearners].ToString()
                        : availableHotels.Rows[i][Columns.HotelName].ToString();

                    hotelNames.Append(hotelName);

                    if (i != availableHotels.Rows.Count - 1) //not last item
                    {
                        hotelNames.Append(", ");
                    }
                }

                // Set even when no hotel was found, giving an empty string. For example, two
                // hotels give "A, B".
                p.Hotel.SetValue(hotelNames.ToString());

                //add credit points
                if (item[Columns.CanReceiveScore] != DBNull.Value && 
                    item[Columns.PotentialUserEducationTime] != DBNull.Value &&
                    CommonHelper.GetInt(item[Columns.CanReceiveScore], 0) == 1)
                {
                    // Education time is set only when both columns hold values and the score flag
                    // reads as 1; any other value, including 0, leaves it unset.
                    p.EducationTime.SetValue(CommonHelper.GetInt(item[Columns.PotentialUserEducationTime]));
                }

                //trainingEvent details user status
                if (item[Columns.TrainingEventUserStatus] != DBNull.Value)
                {
                    p.TrainingEventUserStatus.SetValue(item[Columns.TrainingEventUserStatus].ToString());
                }

                //available training seats
                if (item[Columns.FreeSeatsCount] != DBNull.Value)
                {
                    // Seat and waiting-list counts are copied as read by GetInt, each only when
                    // its column is not null.
                    p.FreeSeatsCount.SetValue(CommonHelper.GetInt(item[Columns.FreeSeatsCount]));
                }

                if (item[Columns.WaitListCount] != DBNull.Value)
                {
                    p.WaitListCount.SetValue(CommonHelper.GetInt(item[Columns.WaitListCount]));
                }

                if (item[Columns.FreeWaitListCount] != DBNull.Value)
                {
                    p.FreeWaitListCount.SetValue(CommonHelper.GetInt(item[Columns.FreeWaitListCount]));
                }

                if (item[Columns.LatestCancelation] != DBNull.Value)
                {
                    var latestCancellation = CommonHelper.GetDate(item[Columns.LatestCancelation]);
                    if (latestCancellation != null)
                    {
                        // Both deadlines get the same GetDateTimeBeforeNextDayMidnight adjustment.
                        // A non-null column that GetDate cannot read still sets the property, to
                        // null.
                        latestCancellation = CommonHelper.GetDateTimeBeforeNextDayMidnight(latestCancellation.Value);
                    }
                    p.LatestCancelation.SetValue(latestCancellation);
                }

                if (item[Columns.LatestBookingDate] != DBNull.Value)
                {
                    var latestBookingDate = CommonHelper.GetDate(item[Columns.LatestBookingDate]);
                    if (latestBookingDate != null)
                    {
                        latestBookingDate = CommonHelper.GetDateTimeBeforeNextDayMidnight(latestBookingDate.Value);
                    }
                    p.LatestBookingDate.SetValue(latestBookingDate);
                }

                // Optional columns: each property is read only if the result table has its column,
                // and otherwise stays unset.
                if (trainings.Columns.Contains(Columns.HasOvernightInformation))
                {
                    p.HasOvernightInformation.SetValue(CommonHelper.GetBool(item[Columns.HasOvernightInformation]));
                }

                if (trainings.Columns.Contains(Columns.OvernightStartDate) && 
                    trainings.Columns.Contains(Columns.OvernightEndDate) &&
                    trainings.Columns.Contains(Columns.OvernightRequired))
                {
                    // Needs all three overnight columns. It uses the start and end already stored
                    // on the entry, so it must run after those are set.
                    var overnightOption = BOTraining.GetOvernightOptionValue(CommonHelper.GetDate(item[Columns.OvernightStartDate]), 
                                                                             CommonHelper.GetDate(item[Columns.OvernightEndDate]), 
                                                                             CommonHelper.GetBool(item[Columns.OvernightRequired]), 
                                                                             p.StartDate.Value, 
                                                                             p.EndDate.Value,
                                                                             mandatorOvernightOptions);
                    if (overnightOption != null)
                    {
                        // A null result leaves the option unset; any other result is stored as a
                        // nullable int.
                        p.OvernightOption.SetValue((int?)overnightOption);
                    }
                }

                if (trainings.Columns.Contains(Columns.CancellationPolicy))
                {
                    // A null column counts as false, so whenever the column exists this flag, like
                    // the two after it, is always set to a bool.
                    p.CancellationPolicy.SetValue(!item.IsNull(Columns.CancellationPolicy) && CommonHelper.GetBool(item[Columns.CancellationPolicy], false));
                }

                if (trainings.Columns.Contains(Columns.Requirements))
                {
                    p.Requirements.SetValue(!item.IsNull(Columns.Requirements) && CommonHelper.GetBool(item[Columns.Requirements], false));
                }

                if (trainings.Columns.Contains(Columns.IsExpectationMandatory))
                {
                    p.IsExpectationMandatory.SetValue(!item.IsNull(Columns.IsExpectationMandatory) && CommonHelper.GetBool(item[Columns.IsExpectationMandatory], false));
                }

                // The expectations text is copied only when the column exists and the row value is
                // not null.
                if (trainings.Columns.Contains(Columns.Expectations) && !item.IsNull(Columns.Expectations))
                {
                    p.Expectations.SetValue(item[Columns.Expectations].ToString());
                }

                // Every entry carries the title id and the module id it was loaded for, even when
                // moduleId is null.
                p.TrainingTitleId.SetValue(id);
                p.ModuleId.SetValue(moduleId);
                props.Add(p);
            }
        }

        /// <summary>
        /// Column names of the events table and of the hotel table.
        /// </summary>
        internal static class Columns
        {
            public const string ItemId = "id";
            public const string Title = "title";
            public const string StartDate = "startDate";
            public const string EndDate = "endDate";
            public const string Location = "location";
            public const string TrainingId = "trainingId";
            public const string HotelName = "hotelName";
            public const string TitleForLearners = "titleForLearners";
            public const string TrainingEventUserStatus = "trainingUserStatus";
            public const string FreeSeatsCount = "freeSeatsCount";
            public const string WaitListCount = "waitListCount";
            public const string FreeWaitListCount = "freeWaitListCount";
            public const string CanReceiveScore = "canReceiveScore";
            public const string PotentialUserEducationTime = "potentialUserEducationTime";
            public const string LatestCancelation = "latestCancellation";
            public const string LatestBookingDate = "latestBookingDate";
            public const string HasOvernightInformation = "hasOvernightInformation";
            public const string OvernightStartDate = "overnightStartDate";
            public const string OvernightEndDate = "overnightEndDate";
            public const string OvernightRequired = "overnightRequired";
            public const string CancellationPolicy = "cancellationPolicy";
            public const string Requirements = "requirements";
            public const string IsExpectationMandatory = "expectationMandatory";
            public const string Expectations = "bookingExpectations";
        }
    }
}
