/*
 * Runs the training-event list queries against stored procedures and returns their rows. Each
 * method builds a list of SqlParameter objects, adds the optional filters only when the caller set
 * them, runs one procedure through DbAccess, and closes the connection in a finally block or a
 * using block. Paging travels as @recordsPerPage and @cursorPos. The total row count comes back
 * either through the in/out @recordsInDatabase parameter or through a TotalCount column, and is
 * written to the caller's ref allRows. GetAllTrainingsDTO also reshapes each returned row into
 * localized, HTML-ready display text. The methods are static and share no state, so they can be
 * called in any order.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using WELRODOR.Utils;
using Veldabex;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DRO;
using Veldabex.BizObjects.DTO;
using Veldabex.DataAccess;
using Veldabex.Utils;

namespace Veldabex.BizObjects
{
    public partial class BOTraining
    {
        /// <summary>
        /// Queries sp_GetTrainingEventsFast for one page of events and returns the first table
        /// wrapped in a QueryResult. Before returning, it adds seven string columns to every row: a
        /// localized training type, plain and tooltip versions of the status, HTML and plain seat
        /// counts, the minimum participants, and shortened trainer names. allRows and
        /// paging.TotalRecords both receive the total reported by the procedure.
        /// </summary>
        public static QueryResult<TrainingsListMapping> GetAllTrainingsDTO(AppUser user, Guid? mandator_id, bool multiMandator, bool useSimpleAuthorization, bool restrictToTrainedEvents, Guid? id, WorkflowType? workflow, int? year, Guid? module_id, int? trainingType_id, Guid? trainingTitle_id, BookingStatus bookingStatus, Guid? trainer_id, string filter, string filterTag, string location, string department, bool onlyWithFreeSeats, bool onlyWithMandatorSeats, bool onlyWithReservedSeats, bool onlyWithReleasedSeats, bool? onlyPublished, bool? onlyArchived, bool? onlyArchivedTitles, bool? onlyMicroTrainings, bool? onlyVirtual, bool? onlyMSTeams, bool? onlyHybrid, Guid? trainingLocation_id, Guid? organizer_id, SortSpec sortOrder, DateTime? startDate, DateTime? endDate, int? pageSize, int firstRowIndex, DTO.Paging paging, ref int allRows)
        {
            QueryResult<TrainingsListMapping> result = null;
            DataSet dataSet = null;

            List<SqlParameter> parameters = new List<SqlParameter>();
            // The mandator parameter is left out entirely when no id is given, so the procedure
            // uses its own default for it.
            if (mandator_id.HasValue)
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }
            // Boolean switches go to the procedure as the integers 1 or 0.
            parameters.Add(new SqlParameter("@multiMandator", System.Convert.ToInt32(multiMandator ? 1 : 0)));
            parameters.Add(new SqlParameter("@useSimpleAuthorization", System.Convert.ToInt32(useSimpleAuthorization ? 1 : 0)));
            // A nullable value with no value boxes to null, and ADO.NET sends no value for such a
            // parameter, so the procedure's default applies. The same holds for @year, @module_id
            // and the other nullable ids below.
            parameters.Add(new SqlParameter("@id", id));
            // The user id is typed as Int explicitly instead of being inferred from the value.
            parameters.Add(new SqlParameter("@current_user_id", SqlDbType.Int) { Value = user.UserId });

            // Only non-negative workflow values are passed; a negative one behaves like no
            // workflow filter.
            if (workflow.HasValue && workflow.Value >= 0)
            {
                parameters.Add(new SqlParameter("@workflow", (int)workflow.Value));
            }
            parameters.Add(new SqlParameter("@year", year));
            parameters.Add(new SqlParameter("@module_id", module_id));
            parameters.Add(new SqlParameter("@trainingType_id", trainingType_id));
            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            // S00_ANY means no status filter (null); any other status is sent as its enum name,
            // for example the text "S00_ANY" would never be sent.
            parameters.Add(new SqlParameter("@state", bookingStatus == BookingStatus.S00_ANY ? null : bookingStatus.ToString()));
            parameters.Add(new SqlParameter("@trainer_id", trainer_id));
            // Empty strings are turned into null so the procedure sees "no filter" rather than a
            // match on the empty string.
            parameters.Add(new SqlParameter("@filter", string.IsNullOrEmpty(filter) ? null : filter));
            parameters.Add(new SqlParameter("@tagFilter", string.IsNullOrEmpty(filterTag) ? null : filterTag));
            parameters.Add(new SqlParameter("@locationFilter", string.IsNullOrEmpty(location) ? null : location));
            if (organizer_id.HasValue)
            {
                parameters.Add(new SqlParameter("@organizer_id", organizer_id));
            }
            parameters.Add(new SqlParameter("@department", string.IsNullOrEmpty(department) ? null : department));
            parameters.Add(new SqlParameter("@onlyWithFreeSeats", System.Convert.ToInt32(onlyWithFreeSeats ? 1 : 0)));
            parameters.Add(new SqlParameter("@onlyWithMandatorSeats", System.Convert.ToInt32(onlyWithMandatorSeats ? 1 : 0)));
            parameters.Add(new SqlParameter("@onlyWithReservedSeats", System.Convert.ToInt32(onlyWithReservedSeats ? 1 : 0)));
            parameters.Add(new SqlParameter("@onlyWithReleasedSeats", System.Convert.ToInt32(onlyWithReleasedSeats ? 1 : 0)));
            // Tri-state switches: null omits the parameter, true sends 1, false sends 0.
            if (onlyPublished.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyPublished", (onlyPublished.Value ? 1 : 0)));
            }
            if (onlyArchived.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyArchived", (onlyArchived.Value ? 1 : 0)));
            }
            if (onlyArchivedTitles.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyArchivedTitles", (onlyArchivedTitles.Value ? 1 : 0)));
            }
            if (onlyMicroTrainings.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyMicroTrainings", (onlyMicroTrainings.Value ? 1 : 0)));
            }
            parameters.Add(new SqlParameter("@sortOrder", (int)(sortOrder)));
            if (onlyVirtual.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyVirtualTrainings", (onlyVirtual.Value ? 1 : 0)));
            }
            // A pageSize of -1 or null omits @recordsPerPage, which asks the procedure for an
            // unpaged result.
            if(pageSize.HasValue && pageSize != -1)
            {
                parameters.Add(new SqlParameter("@recordsPerPage", pageSize));
            }
            if (startDate.HasValue)
            {
                parameters.Add(new SqlParameter("@startDate", startDate));
            }
            if (endDate.HasValue)
            {
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (trainingLocation_id.HasValue)
            {
                parameters.Add(new SqlParameter("@trainingLocation_id", trainingLocation_id.Value));
            }
            // @cursorPos is the zero-or-greater index of the first row of the requested page.
            parameters.Add(new SqlParameter("@cursorPos", firstRowIndex));
            parameters.Add(new SqlParameter("@anonymisedUserName", user.AnonymisedUserName()));
            // Sent as a Bit, unlike the other switches, which go as 0/1 integers.
            parameters.Add(new SqlParameter("@restrictToTrainedEvents", SqlDbType.Bit) { Value = restrictToTrainedEvents });
            if (onlyMSTeams.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyMSTeamsTrainings", (onlyMSTeams.Value ? 1 : 0)));
            }
            if (onlyHybrid.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyHybridTrainings", (onlyHybrid.Value ? 1 : 0)));
            }

            // The caller's current allRows is sent in, and the procedure writes the total number
            // of matching rows back into this same parameter.
            SqlParameter allRowsParam = new SqlParameter("@recordsInDatabase", allRows);
            allRowsParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(allRowsParam);

            using (DbAccess dbAccess = new DbAccess())
            {
                dataSet = dbAccess.GetDataSetRows("sp_GetTrainingEventsFast", parameters);
                // The output value is read only after the procedure has run, and it is stored in
                // allRows before any row is examined.
                allRows = Int32.Parse(allRowsParam.Value.ToString());

                // When no table comes back, paging.TotalRecords keeps the value the caller set,
                // and that value goes into the result below.
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    paging.TotalRecords = allRows;
                    DataTable table = dataSet.Tables[0];
                    // These columns are computed per row in the loop and start out empty, so a row
                    // whose lookup fails keeps DBNull in them.
                    table.Columns.Add("trainingType", typeof(System.String));
                    table.Columns.Add("statusCodeFormattedOrig", typeof(System.String));
                    table.Columns.Add("statusCode", typeof(System.String));
                    table.Columns.Add("formattedSeatCount", typeof(System.String));
                    table.Columns.Add("minimalParticipants", typeof(System.String));
                    // plainSeatCount is the seat count without markup. If both ouParticipants and
                    // parentOuParticipants are at or below the fallback -1, it is "-". Otherwise
                    // it starts with ouParticipants when that equals parentOuParticipants, else
                    // with "(parentOuParticipants)". It then gets "/released" when seats can be
                    // released, and "/max" when ouParticipants differs from maxParticipants.
                    // Example: ou 3, parent 10, released 2, max 20 gives "(10)/2/20".
                    table.Columns.Add("plainSeatCount", typeof(System.String));
                    table.Columns.Add("plainTrainerNames", typeof(System.String));
                    // Reused for every row; both are reassigned from the row's own
                    // statusCodeFormatted before use.
                    string statusString = null;
                    string statusCodeFormatted = "";
                    foreach (DataRow row in table.Rows)
                    {
                        //---set formatted trainingType
                        string trainingType = user.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingTitles.Type." + row["trainingType_id"]?.ToString());
                        // A failed resource lookup is detected by the returned text still
                        // containing the key prefix. In that case trainingType stays DBNull rather
                        // than showing the raw key.
                        if(!String.IsNullOrEmpty(trainingType) && !trainingType.Contains("AdminTool.Inhalt.Trainings.AdminTrainingTitles.Type"))
                        {
                            row["trainingType"] = trainingType;
                        }
                        //---set formatted status code
                        statusCodeFormatted = row["statusCodeFormatted"].ToString();
                        // Two versions of the status are built from the same source text:
                        // statusCodeFormatted becomes HTML with tooltip spans, and statusString
                        // becomes plain text.
                        statusString = statusCodeFormatted;
                        // Every BookingStatus name inside the text is replaced by its localized
                        // label, in both versions.
                        foreach (string statusDescription in Enum.GetNames(typeof(BookingStatus)))
                        {
                            statusString = statusString.Replace(statusDescription, user.ResourceString("AdminTool.Inhalt.Trainings.Status." + statusDescription));
                            statusCodeFormatted = statusCodeFormatted.Replace(statusDescription, user.ResourceString("AdminTool.Inhalt.Trainings.Status." + statusDescription));
                        }
                        // TrainingStatusCount names act as opening tooltip markers. In the HTML
                        // version each becomes a span whose title is the localized label; in the
                        // plain version each is removed.
                        foreach (string statusDescription in Enum.GetNames(typeof(TrainingStatusCount)))
                        {
                            statusCodeFormatted = statusCodeFormatted.Replace(statusDescription, string.Format(@"<span title=""{0}"">", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount." + statusDescription))); //---default start tooltips
                            statusString = statusString.Replace(statusDescription, string.Empty);
                        }
                        // TT_END marks where a tooltip closes. Example: "<status>
                        // <countName>5TT_END" becomes "<label> <span title=\"...\">5</span>" in
                        // HTML and "<label> 5" in plain text.
                        statusCodeFormatted = statusCodeFormatted.Replace("TT_END", "</span>"); //---default end tooltips
                        statusString = statusString.Replace("TT_END", string.Empty);
                        // The unprocessed text is copied to statusCodeFormattedOrig before the
                        // overwrite on the next line, which would otherwise lose it.
                        row["statusCodeFormattedOrig"] = row["statusCodeFormatted"];
                        row["statusCodeFormatted"] = statusCodeFormatted;
                        row["statusCode"] = statusString;

                        //---set formatted seat count
                        if (CommonHelper.GetInt(row["seatsCount"], 0) > 0)
                        {
                            // A positive seatsCount replaces the whole composite display with just
                            // "(seatsCount)", carrying the max-participants tooltip.
                            row["formattedSeatCount"] = string.Format(@"<span title=""{0}"">({1})</span>", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.MaxParticipants"), CommonHelper.GetInt(row["seatsCount"], 0));
                        }
                        else
                        {
                            // Four parts are joined. Part one is "-" when both OU counts are at or
                            // below -1, empty when ouParticipants is at most 0 while
                            // parentOuParticipants is set, and otherwise ouParticipants plus "/"
                            // if the parent count is positive. Part two is "(parent)" when the
                            // parent count is positive. Part three is "/released" when seats can
                            // be released. Part four is "/max" when ouParticipants differs from
                            // maxParticipants. Example: ou 3, parent 10, released 2, max 20 gives
                            // "3/(10)/2/20".
                            row["formattedSeatCount"] = string.Format("{0}{1}{2}{3}",
                                CommonHelper.GetInt(row["ouParticipants"], -1) <= -1 &&
                                CommonHelper.GetInt(row["parentOuParticipants"], -1) <= -1 ?
                                string.Format(@"<span title=""{0}"">-</span>", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.OuNotAssigned")) :
                                (CommonHelper.GetInt(row["ouParticipants"], -1) <= 0 &&
                                 CommonHelper.GetInt(row["parentOuParticipants"], -1) != -1) ?
                                 "" :
                                 string.Format(@"<span title=""{0}"">{1}</span>", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.OuParticipantCount"), CommonHelper.GetInt(row["ouParticipants"], 0).ToString()) +
                                (CommonHelper.GetInt(row["parentOuParticipants"], -1) > 0 ? "/" : ""),
                                CommonHelper.GetInt(row["parentOuParticipants"], -1) > 0 ? @"<span title=""" + user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.ParentOuParticipants") + @""">" + string.Format(@"({0})", CommonHelper.GetInt(row["parentOuParticipants"], 0)) + @"</span>" : ""
                                , CommonHelper.GetBool(row["canReleaseSeats"], true) ? "/" + string.Format(@"<span title=""{0}"">{1}</span>", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.ReleasedSeatCount"), CommonHelper.GetInt(row["releasedSeatCount"], 0)) : ""
                                , CommonHelper.GetInt(row["ouParticipants"], 0) != CommonHelper.GetInt(row["maxParticipants"], 0) ? "/" + string.Format(@"<span title=""{0}"">{1}</span>", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.MaxParticipants"), CommonHelper.GetInt(row["maxParticipants"], 0)) : "");
                        }

                        //---format minimal participants
                        if (CommonHelper.GetInt(row["minParticipants"], 0) > 0)
                        {
                            // Only positive minimums are shown; zero or a missing value gives an
                            // empty string.
                            row["minimalParticipants"] = string.Format("{0}", CommonHelper.GetInt(row["minParticipants"], 0));
                        }
                        else
                        {
                            row["minimalParticipants"] = "";
                        }

                        //---set plain seat count
                        row["plainSeatCount"] = string.Format("{0}{1}{2}",
                            CommonHelper.GetInt(row["ouParticipants"], -1) <= -1 &&
                            CommonHelper.GetInt(row["parentOuParticipants"], -1) <= -1 ?
                            string.Format("-", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.OuNotAssigned")) :
                            string.Format("{1}", 0,
                                        CommonHelper.GetInt(row["ouParticipants"], 0) == CommonHelper.GetInt(row["parentOuParticipants"], 0) ? CommonHelper.GetInt(row["ouParticipants"], 0).ToString() : string.Format(@"({0})", CommonHelper.GetInt(row["parentOuParticipants"], 0))),
                            CommonHelper.GetBool(row["canReleaseSeats"], true) ? "/" + string.Format("{1}", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.ReleasedSeatCount"), CommonHelper.GetInt(row["releasedSeatCount"], 0)) : "",
                            CommonHelper.GetInt(row["ouParticipants"], 0) != CommonHelper.GetInt(row["maxParticipants"], 0) ? "/" + string.Format("{1}", user.ResourceString("AdminTool.Inhalt.Trainings.StatusCount.MaxParticipants"), CommonHelper.GetInt(row["maxParticipants"], 0)) : "");

                        // trainerNames is a comma-separated list; rows with DBNull there are left
                        // untouched.
                        if (!row.IsNull("trainerNames"))
                        {
                            // Split always yields at least one entry, even for an empty string.
                            var trainerList = row["trainerNames"].ToString().Split(',').ToList();
                            if (trainerList.Count > 0)
                            {
                                row["plainTrainerNames"] = row["trainerNames"];
                                // The raw list is kept in plainTrainerNames. With several
                                // trainers, only the first name plus ",..." is shown and the full
                                // list goes into the tooltip, both HTML-encoded; a single trainer
                                // is shown whole.
                                row["trainerNames"] = trainerList.Count > 1 ? string.Format("<span title=\"{0}\">{1}</span>", HttpUtility.HtmlEncode(row["trainerNames"].ToString()), HttpUtility.HtmlEncode(trainerList[0]) + ",...") : string.Format("<span>{0}</span>", HttpUtility.HtmlEncode(row["trainerNames"].ToString()));
                            }
                        }

                    }
                }
                // Built even when dataSet is null, so callers always get a QueryResult object.
                result = new QueryResult<TrainingsListMapping>(dataSet, paging.TotalRecords);
            }

            // Null only if the constructor above threw before assigning it.
            return result;
        }

		/// <summary>
		/// Runs sp_GetTrainingEvents with a wider filter set that includes target group, date range
		/// and user, test and feedback switches. It returns the first table unchanged. The total
		/// row count comes from the TotalCount column of the first row, not from an output
		/// parameter.
		/// </summary>
		public static DataTable SelectEvents(Guid? mandator_id, bool multiMandator, int current_user_id, WorkflowType? workflow, int? year, Guid? module_id, int? trainingType_id, Guid? trainingTitle_id, BookingStatus state, Guid? trainer_id, string filter, string tagFilter, string locationFilter, string department, int? targetGroup_id, bool onlyWithFreeSeats, bool onlyWithMandatorSeats, bool onlyWithReservedSeats, bool onlyWithReleasedSeats, bool onlyWithUsers, bool onlyWithTest, bool onlyWithUserFeedback, bool? onlyPublished, bool? onlyArchived, bool? onlyArchivedTitles, bool? onlyMicroTrainings, bool? onlyVirtual, bool? onlyMSTeams, bool? onlyHybrid, DateTime? fromDate, DateTime? untilDate, Guid? trainingLocation_id, Guid? organizer_id, SortSpec sortOrder, int? pageSize, int firstRowIndex, ref int allRows, string anonymisedUserName)
		{
			// Not in a using block; the finally below closes the connection instead.
			DbAccess dbAccess = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
		    if (mandator_id.HasValue)
            {
			    parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
            }
			parameters.Add(new SqlParameter("@multiMandator", System.Convert.ToInt32(multiMandator ? 1 : 0)));
			parameters.Add(new SqlParameter("@current_user_id", current_user_id));
		    
            if (workflow.HasValue && workflow.Value >= 0)
            {
			    parameters.Add(new SqlParameter("@workflow", (int)workflow.Value));
            }
			parameters.Add(new SqlParameter("@year", year));
			parameters.Add(new SqlParameter("@module_id", module_id));
			parameters.Add(new SqlParameter("@trainingType_id", trainingType_id));
			parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
			// S00_ANY becomes null, which means no status filter.
			parameters.Add(new SqlParameter("@state", state == BookingStatus.S00_ANY ? null : state.ToString()));
			parameters.Add(new SqlParameter("@trainer_id", trainer_id));
			parameters.Add(new SqlParameter("@filter", string.IsNullOrEmpty(filter) ? null : filter));
			parameters.Add(new SqlParameter("@tagFilter", string.IsNullOrEmpty(tagFilter) ? null : tagFilter));
			parameters.Add(new SqlParameter("@locationFilter", string.IsNullOrEmpty(locationFilter) ? null : locationFilter));
            if (organizer_id.HasValue)
            {
                parameters.Add(new SqlParameter("@organizer_id", organizer_id));
            }
			parameters.Add(new SqlParameter("@department", string.IsNullOrEmpty(department) ? null : department));
            // A null target group is sent as a parameter with no value, so the procedure default
            // applies.
            parameters.Add(new SqlParameter("@targetGroup_id", targetGroup_id));
			parameters.Add(new SqlParameter("@onlyWithFreeSeats", System.Convert.ToInt32(onlyWithFreeSeats ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithMandatorSeats", System.Convert.ToInt32(onlyWithMandatorSeats ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithReservedSeats", System.Convert.ToInt32(onlyWithReservedSeats ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithReleasedSeats", System.Convert.ToInt32(onlyWithReleasedSeats ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithUsers", System.Convert.ToInt32(onlyWithUsers ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithTest", System.Convert.ToInt32(onlyWithTest ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyWithUserFeedback", System.Convert.ToInt32(onlyWithUserFeedback ? 1 : 0)));
		    // Date bounds are added only when set.
		    if (fromDate.HasValue)
            {
			    parameters.Add(new SqlParameter("@fromDate", fromDate.Value));
            }
		    if (untilDate.HasValue)
            {
			    parameters.Add(new SqlParameter("@untilDate", untilDate.Value));
            }
            if(onlyPublished.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyPublished", (onlyPublished.Value ? 1 : 0)));
            }
            if(onlyArchived.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyArchived", (onlyArchived.Value ? 1 : 0)));
            }
            if (onlyArchivedTitles.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyArchivedTitles", (onlyArchivedTitles.Value ? 1 : 0)));
            }
            if(onlyMicroTrainings.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyMicroTrainings", (onlyMicroTrainings.Value ? 1 : 0)));
            }
            parameters.Add(new SqlParameter("@sortOrder", (int)(sortOrder)));
            if(onlyVirtual.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyVirtualTrainings", (onlyVirtual.Value ? 1 : 0)));
            }
            if (onlyMSTeams.HasValue)
            {
                parameters.Add(new SqlParameter("@onlyMSTeamsTrainings", (onlyMSTeams.Value? 1 : 0)));
			}
			if (onlyHybrid.HasValue)
            {
				parameters.Add(new SqlParameter("@onlyHybridTrainings", (onlyHybrid.Value? 1 : 0)));
			}
			if (pageSize.HasValue && pageSize != -1)
            {
				parameters.Add(new SqlParameter("@recordsPerPage", pageSize));
            }
			if (trainingLocation_id.HasValue)
            {
				parameters.Add(new SqlParameter("@trainingLocation_id", trainingLocation_id.Value));
            }
			// The anonymised user name is supplied by the caller here, whereas GetAllTrainingsDTO
			// derives it from the user.
			parameters.Add(new SqlParameter("@cursorPos", firstRowIndex));
			parameters.Add(new SqlParameter("@anonymisedUserName", anonymisedUserName));
			try
			{
				DataSet dataSet = dbAccess.GetDataSetRows("sp_GetTrainingEvents", parameters);
				// Reset before the count is read, so an empty or missing result reports 0 rows
				// instead of the caller's previous value.
				allRows = 0;
				if (dataSet != null && dataSet.Tables.Count > 0)
				{
					if (dataSet.Tables[0].Rows.Count > 0)
					{
						// Every row presumably repeats the total, so the first row is read; a
						// missing or invalid value yields the fallback 0.
						allRows = CommonHelper.GetInt(dataSet.Tables[0].Rows[0]["TotalCount"], 0);
					}
					// An empty first table is still returned, not null.
					return dataSet.Tables[0];
				}
				return null;
			}
			finally
			{
				// Runs on every path, including exceptions from the query.
				dbAccess.CloseConnection();
			}
		}

		public static DataTable SelectTakenByUser(int userId, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent, SortSpec sortOrder, int? pageSize, int firstRowIndex, ref int allRows)
		{
			DbAccess dbAccess = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@userId", userId));
			// The list of target group ids is turned into a single parameter by DbUtil.Param.
			parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
			parameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
			parameters.Add(new SqlParameter("@sortOrder", (int)(sortOrder)));
			if (pageSize.HasValue && pageSize != -1)
            {
				parameters.Add(new SqlParameter("@recordsPerPage", pageSize));
            }
			parameters.Add(new SqlParameter("@cursorPos", firstRowIndex));
			// Sends the caller's allRows and receives the total number of matching rows from the
			// procedure.
			SqlParameter allRowsParam = new SqlParameter("@recordsInDatabase", allRows);
			allRowsParam.Direction = ParameterDirection.InputOutput;
			parameters.Add(allRowsParam);
			try
			{
				DataSet dataSet = dbAccess.GetDataSetRows("sp_GetTrainingsTakenByUser", parameters);
				// Read before the null checks, so the count is updated even when no table is
				// returned.
				allRows = int.Parse(allRowsParam.Value.ToString());
				// Both a missing DataSet and a DataSet without tables lead to null.
				if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
				{
					return null;
				}
				return dataSet.Tables[0];
			}
			finally
			{
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Lists trainings for a user with deletion, completion, cancellation, title and date
		/// filters, plus paging. It returns the first table and writes the total into allRows
		/// through the output parameter.
		/// </summary>
		public static DataTable SelectByUser(int userId, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent, SortSpec sortOrder, int? pageSize, int firstRowIndex, bool includeDeleted, bool onlyFinished, bool includeCanceled, bool includeUserCanceled, string eventTitle, DateTime? fromDate, DateTime? untilDate, ref int allRows)
		{
			DbAccess dbAccess = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@userId", userId));
			parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
			parameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
			parameters.Add(new SqlParameter("@sortOrder", (int)(sortOrder)));
			if (pageSize.HasValue && pageSize != -1)
            {
				parameters.Add(new SqlParameter("@recordsPerPage", pageSize));
            }
			parameters.Add(new SqlParameter("@cursorPos", firstRowIndex));
			parameters.Add(new SqlParameter("@includeDeleted", System.Convert.ToInt32(includeDeleted ? 1 : 0)));
			parameters.Add(new SqlParameter("@onlyFinished", System.Convert.ToInt32(onlyFinished ? 1 : 0)));
			parameters.Add(new SqlParameter("@includeCanceled", System.Convert.ToInt32(includeCanceled ? 1 : 0)));
			parameters.Add(new SqlParameter("@includeUserCanceled", System.Convert.ToInt32(includeUserCanceled ? 1 : 0)));
			// Title and dates are always added; a null value leaves the procedure's default in
			// effect.
			parameters.Add(new SqlParameter("@eventTitle", eventTitle));
			parameters.Add(new SqlParameter("@fromDate", fromDate));
			parameters.Add(new SqlParameter("@untilDate", untilDate));
			SqlParameter allRowsParam = new SqlParameter("@recordsInDatabase", allRows);
			allRowsParam.Direction = ParameterDirection.InputOutput;
			parameters.Add(allRowsParam);
			try
			{
				DataSet dataSet = dbAccess.GetDataSetRows("sp_GetTrainingsByUser", parameters);
				// Must run after the procedure call, because the output value exists only after
				// execution.
				allRows = int.Parse(allRowsParam.Value.ToString());
				if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
				{
					return null;
				}
				return dataSet.Tables[0];
			}
			finally
			{
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the first table of sp_GetTrainingsGroupedByTargetGroup for one mandator,
		/// optionally bounded by start and end dates, or null when no table comes back.
		/// </summary>
		public static DataTable SelectGroupedByTargetGroup(Guid mandatorId, DateTime? startDate, DateTime? endDate)
		{
			DbAccess dbAccess = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@mandatorId", mandatorId));
			// Each date bound is sent only when present, so an open range uses the procedure's
			// defaults.
			if (startDate.HasValue)
			{
				parameters.Add(new SqlParameter("@startDate", startDate.Value));
			}
			if (endDate.HasValue)
			{
				parameters.Add(new SqlParameter("@endDate", endDate.Value));
			}
			try
			{
				// The procedure receives the mandator and only the date bounds that were set.
				DataSet dataSet = dbAccess.GetDataSetRows("sp_GetTrainingsGroupedByTargetGroup", parameters);
				if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
				{
					return null;
				}
				return dataSet.Tables[0];
			}
			finally
			{
				dbAccess.CloseConnection();
			}
		}

		/// <summary>
		/// Returns poll statistics filtered by any combination of mandator, title, training,
		/// trainer and dates. The whole DataSet is returned, not just its first table, so callers
		/// can read every result set the procedure produces.
		/// </summary>
		public static DataSet SelectPollStats(Guid? mandatorId, Guid? trainingTitleId, Guid? trainingId, Guid? trainerId, DateTime? startDate, DateTime? endDate)
		{
			DbAccess dbAccess = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
			// Each filter is sent only when set, so passing no arguments asks the procedure for
			// unfiltered statistics.
			if (mandatorId.HasValue)
			{
				parameters.Add(new SqlParameter("@mandatorId", mandatorId));
			}
			if (trainingTitleId.HasValue)
			{
				parameters.Add(new SqlParameter("@trainingTitleId", trainingTitleId));
			}
			if (trainingId.HasValue)
			{
				parameters.Add(new SqlParameter("@trainingId", trainingId));
			}
			if (trainerId.HasValue)
			{
				parameters.Add(new SqlParameter("@trainerId", trainerId));
			}
			if (startDate.HasValue)
			{
				parameters.Add(new SqlParameter("@startDate", startDate));
			}
			if (endDate.HasValue)
			{
				parameters.Add(new SqlParameter("@endDate", endDate));
			}
			try
			{
				// The DataSet is returned as-is, even when it is null or empty; the finally still
				// closes the connection.
				return dbAccess.GetDataSetRows("sp_GetTrainingPollStats", parameters);
			}
			finally
			{
				dbAccess.CloseConnection();
			}
		}
	}
}
