using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
using System.Linq;
using System.Web.UI;
using System.Reflection;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Exceptions;
using System.Globalization;
using Veldabex.DataAccess;
using System.Web;

namespace Veldabex.BizObjects
{
	[System.Runtime.InteropServices.ComVisible(true)]
    public partial class BOTraining
    {
        #region Static methods

        /// <summary>
        /// Determine the sortSepc from caption (localization key) and ascending/descending
        /// </summary>
        /// <param name="caption">Localization key</param>
        /// <param name="ascDesc">asc or desc</param>
        /// <returns></returns>
        public static SortSpec DetermineSortSpec(string caption, string ascDesc)
        {
            // A null caption returns this default whatever ascDesc says. Unknown captions also
            // keep it, but can still be switched to descending below.
            SortSpec sortSpec = SortSpec.TitleForLearnersAsc;
            if (caption != null)
            {
                switch (caption)
                {
                    // Both the general Title caption and the list Title caption sort by
                    // TitleForLearnersAsc. The TitleForLearners caption below uses
                    // TitleForLearnersAdminAsc.
                    case ":AdminTool.Inhalt.Trainings.List.Caption.Title":
                    case ":AdminTool.General.Caption.Title":
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.MicroTitle":
						sortSpec = SortSpec.TitleForLearnersAsc;
                        break;
                    case ":AdminTool.General.Caption.TitleForLearners":
						sortSpec = SortSpec.TitleForLearnersAdminAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.List.Caption.StartDate":
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.StartDate":
                        sortSpec = SortSpec.StartDateAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.List.Caption.EndDate":
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.EndDate":
                        sortSpec = SortSpec.EndDateAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.List.Caption.Status":
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.State":
                        sortSpec = SortSpec.StatusCodeAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.List.Caption.CreatedBy":
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.CreatedBy":
                        sortSpec = SortSpec.CreatedByAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.Mandator":
                        sortSpec = SortSpec.MandatorAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.Type":
                        sortSpec = SortSpec.TypeAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.Trainer":
                        sortSpec = SortSpec.TrainerAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.SeatCount":
                        sortSpec = SortSpec.SeatCountAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.ReleasedSeatCount":
                        sortSpec = SortSpec.ReleasedSeatCountAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.Location":
                        sortSpec = SortSpec.LocationAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.TrainingLocation":
                        sortSpec = SortSpec.TrainingLocationAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEventInfo.Label.Organizer":
                        sortSpec = SortSpec.OrganizerAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.Workflow":
                        sortSpec = SortSpec.WorkflowAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingEvents.Caption.IsPublished":
                        sortSpec = SortSpec.PublishedAsc;
                        break;
                    case ":AdminTool.General.Caption.Tag":
                        sortSpec = SortSpec.TagAsc;
                        break;
                    default:
                        break;
                }
                // descending sort
                if (ascDesc.Equals("desc"))
                {
                    // Descending depends on every descending SortSpec member coming directly after
                    // its ascending one, so adding 1 turns StartDateAsc into its descending pair.
                    // A member inserted between such a pair would break this mapping. The
                    // comparison is case-sensitive, so "DESC" stays ascending, and a null ascDesc
                    // throws NullReferenceException once caption is non-null.
                    sortSpec = sortSpec + 1;
                }
            }
            return sortSpec;
        }

        /// <summary>
        /// Determine the sortSepc from key and ascending/descending
        /// </summary>
        /// <param name="caption">Localization key</param>
        /// <param name="ascDesc">asc or desc</param>
        /// <returns></returns>
        public static SortSpecForTitles GetSortSpecForTitles(string caption, string ascDesc)
        {
            // A null caption returns TitleAsc; unknown captions keep it and may still be made
            // descending.
            SortSpecForTitles sortSpec = SortSpecForTitles.TitleAsc;
            if (caption != null)
            {
                switch (caption)
                {
                    case ":AdminTool.General.Caption.Title":
                        sortSpec = SortSpecForTitles.TitleAsc;
                        break;
                    case ":AdminTool.General.Caption.TitleForLearners":
                        sortSpec = SortSpecForTitles.TitleForLearnerAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingTitles.Caption.Type":
                        sortSpec = SortSpecForTitles.TypeAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingTitles.Caption.Workflow":
                        sortSpec = SortSpecForTitles.WorkflowAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingTitles.Caption.Creator":
                        sortSpec = SortSpecForTitles.CreatorAsc;
                        break;

                    default:
                        break;
                }
                // descending sort
                if (ascDesc.Equals("desc"))
                {
                    // The same rule applies to SortSpecForTitles: each descending member must
                    // directly follow its ascending one. The "desc" match is case-sensitive, and a
                    // null ascDesc throws here.
                    sortSpec = sortSpec + 1;
                }
            }
            return sortSpec;
        }

        /// <summary>
        /// Determine the sortSepc from key and ascending/descending
        /// </summary>
        /// <param name="caption">Localization key</param>
        /// <param name="ascDesc">asc or desc</param>
        /// <returns></returns>
        public static SortSpec GetSortSpecForEvents(string caption, string ascDesc)
        {
            // A null caption returns StartDateAsc; any caption other than the two end-date and
            // start-date keys sorts by start date.
            SortSpec sortSpec = SortSpec.StartDateAsc;
            if (caption != null)
            {
                switch (caption)
                {
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingTitleInfo.Caption.StartDate":
                        sortSpec = SortSpec.StartDateAsc;
                        break;
                    case ":AdminTool.Inhalt.Trainings.AdminTrainingTitleInfo.Caption.EndDate":
                        sortSpec = SortSpec.EndDateAsc;
                        break;

                    default:
                        break;
                }
                // descending sort
                if (ascDesc.Equals("desc"))
                {
                    // Adding 1 relies on SortSpec keeping each descending member right after its
                    // ascending one, as in DetermineSortSpec.
                    sortSpec = sortSpec + 1;
                }
            }
            return sortSpec;
        }

		/// <summary>
		/// Parses a status by member name; unknown names throw, unlike in the int overload.
		/// </summary>
		public static BookingStatus ParseBookingStatus(string statusString)
		{
			// Only the text before the first space is parsed, so "S30_BOOKED extra" becomes
			// "S30_BOOKED". A null statusString throws NullReferenceException here.
			if (statusString.IndexOf(" ") > -1)
			{
				statusString = statusString.Substring(0, statusString.IndexOf(" "));
			}

			// IsDefined with a string checks member names exactly and case-sensitively. So "30" or
			// "s30_booked" are rejected here, even though Enum.Parse alone would accept them.
			if (!Enum.IsDefined(typeof(BookingStatus), statusString))
			{
				throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid BookingStatus", statusString));
			}

			return (BookingStatus)Enum.Parse(typeof(BookingStatus), statusString);
		}

        /// <summary>
        /// Maps the number that prefixes each member name, for example 55 to
        /// S55_INVITATION_ACKNOWLEDGED. It uses an explicit table instead of a cast, so it does not
        /// depend on the enum's underlying values.
        /// </summary>
        public static BookingStatus ParseBookingStatus(int statusCode)
        {
            switch (statusCode)
	        {
                case 0: return BOTraining.BookingStatus.S00_ANY;
		        case 10: return BOTraining.BookingStatus.S10_NO_BOOKINGS;
                case 20: return BOTraining.BookingStatus.S20_BOOKABLE;
                case 25: return BOTraining.BookingStatus.S25_EXPIRED;
                case 27: return BOTraining.BookingStatus.S27_IS_WAITING;
                case 30: return BOTraining.BookingStatus.S30_BOOKED;
                case 40: return BOTraining.BookingStatus.S40_HAS_BOOKINGS;
                case 50: return BOTraining.BookingStatus.S50_INVITED;
                case 55: return BOTraining.BookingStatus.S55_INVITATION_ACKNOWLEDGED;
                case 60: return BOTraining.BookingStatus.S60_CANCELLED;
                case 65: return BOTraining.BookingStatus.S65_TRAINING_CANCELLED;
                case 68: return BOTraining.BookingStatus.S68_HAS_WAITLIST;
                case 70: return BOTraining.BookingStatus.S70_FULL;
                case 80: return BOTraining.BookingStatus.S80_FINISHED;
                case 82: return BOTraining.BookingStatus.S82_WAS_PRESENT;
                case 83: return BOTraining.BookingStatus.S83_CLOSED;
                case 85: return BOTraining.BookingStatus.S85_PARTICIPATED_NO_POLLS;
				case 90: return BOTraining.BookingStatus.S90_PARTICIPATED;
				// Unknown codes fall back to S00_ANY instead of throwing, and GetTrainings treats
				// S00_ANY as no status filter.
				default: return BOTraining.BookingStatus.S00_ANY;
	        }
        }

        /// <summary>
        /// Converts each NotificationType to its underlying int, keeping input order and
        /// duplicates. A null list throws.
        /// </summary>
        public static List<int> GetNotificationTypeList(List<NotificationType> list)
        {
            List<int> returnList = new List<int>();

            foreach (NotificationType notifType in list)
            {
                returnList.Add((int)notifType);
            }
            return returnList;
        }

        public static string GetNotificationTypeStringList(List<NotificationType> list)
        {
            List<String> returnList = new List<string>();

            foreach (BizObjects.BOTraining.NotificationType notifType in list)
            {
                returnList.Add(((int)notifType).ToString());
            }
            // The values are joined with commas and no spaces, so types with values 10 and 20 give
            // "10,20".
            return string.Join(",", returnList.ToArray());
        }

        /// <summary>
        /// Get all years in which trainings take place (based on BEGINDATE)
        /// </summary>
        /// <param name="mandator_id">Mandator id (if null all)</param>
        /// <returns>DataTable with VALUE and DISPLAY column</returns>
        public static DataTable GetYearsWithTrainings(Guid? mandator_id)
        {
            DbAccess access = new DbAccess();
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                // @mandator_id is omitted when null, so the procedure's own default applies, which
                // by the summary covers all mandators.
                if (mandator_id.HasValue)
                {
                    parameters.Add(new SqlParameter("@mandator_id", mandator_id.Value));
                }
                return access.GetDataSetRows("sp_GetYearsWithTrainings", parameters).Tables[0];
            }
            finally
            {
                // The connection is closed even when the call throws. The returned DataTable holds
                // fetched rows and is read after the close.
                access.CloseConnection();
            }
        }

        /// <summary>
        /// Returns the ItemTag of the next possible TrainingEvent.
        /// This is determined by using the current article number pattern and counting the events
        /// </summary>
        /// <returns>The ItemTag</returns>
        public static string GetNextPossibleTrainingEventTagCount(string patternValue)
        {
            string tagValue = string.Empty;
            using (DbAccess access = new DbAccess())
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@pattern", patternValue));
                // The scalar result is returned in its string form.
                tagValue = access.ExecuteScalar("sp_GetNextAvailableItemTagWithPattern", parameters).ToString();
            }
            return tagValue;
        }

        /// <summary>
        /// Select one training specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="training_id"></param>
        /// <returns>The training data in a DataRow</returns>
        /// <remarks>NULL if no training has been found</remarks>
        public static DataRow Select(Guid mandator_id, Guid training_id)
        {
            // Chains to the four-argument overload with neither version nor user.
            return Select(mandator_id, training_id, null);
        }

        /// <summary>
        /// Select one training specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="training_id"></param>
        /// <param name="user_id">The user's id</param>
        /// <returns>The training data in a DataRow</returns>
        /// <remarks>Null if no training has been found</remarks>
        public static DataRow Select(Guid mandator_id, Guid training_id, int? user_id)
        {
            // Chains to the four-argument overload without a version.
            return Select(mandator_id, training_id, null, user_id);
        }

        /// <summary>
        /// Select one training specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="training_id"></param>
        /// <param name="version">The training's version</param>
		/// <param name="user_id">The user's id</param>
        /// <returns>The training data in a DataRow</returns>
        /// <remarks>Null if no training has been found</remarks>
        public static DataRow Select(Guid mandator_id, Guid training_id, int? version, int? user_id)
        {
            DbAccess access = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@training_id", training_id));
			// An absent version or user is omitted rather than sent, leaving the procedure's
			// defaults in effect.
			if (version.HasValue)
			{
				parameters.Add(new SqlParameter("@version", version.Value));
			}
            if (user_id.HasValue)
            {
                parameters.Add(new SqlParameter("@user_id", user_id.Value));
            }

            try
            {
                DataTable table = access.GetDataSetRows("sp_GetTraining", parameters).Tables[0];

                // Only the first row is used; further rows are ignored, and no row gives null.
                if (table.Rows.Count > 0)
                {
                    return table.Rows[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                access.CloseConnection();
            }
        }

		/// <summary>
		/// Select basic data of training
		/// </summary>
		/// <param name="mandator_id"></param>
		/// <param name="training_id"></param>
		/// <param name="version">Version</param>
		/// <returns></returns>
		public static DataRow GetTrainingBasic(Guid mandator_id, Guid training_id, int? version = null)
		{
			DbAccess access = new DbAccess();
			List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@training_id", training_id));
            // An absent version is omitted, so the procedure's default applies.
            if (version.HasValue)
            {
                parameters.Add(new SqlParameter("@version", version.Value));
            }

			try
			{
				DataTable table = access.GetDataSetRows("sp_GetTrainingBasic", parameters).Tables[0];

				// Only the first row is returned; no row gives null.
				if (table.Rows.Count > 0)
				{
					return table.Rows[0];
				}
				else
				{
					return null;
				}
			}
			finally
			{
				access.CloseConnection();
			}
		}

        /// <summary>
        /// Selects all Trainings of module's a user is acting as target group manager in
        /// </summary>
		/// <param name="userAsTargetGroupManager">Target group manager</param>
		/// <returns>all Training data as DataTable</returns>
		public static DataTable Select(AppUser userAsTargetGroupManager)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@user_id", userAsTargetGroupManager.UserId));
            DbAccess dbAccess = new DbAccess();

            DataSet ds = null;
            try
            {
                int retval = dbAccess.GetDataSetRows(out ds, "sp_GetTrainingsForTGM", parameters);
                // A nonzero return code throws before any table is read.
                if (retval != 0)
                {
                    throw new Exception(String.Format("Error in {0}", "sp_GetTrainingsForTGM"));
                }
                // Returns null when the procedure produced no result set, which differs from an
                // empty table.
                if (ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
				if (ds != null)
				{
					ds.Dispose();
				}
				dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Select all training records for module specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <param name="user_id">The current user's id</param>
        /// <returns></returns>
        public static DataTable GetTrainings(Guid mandator_id, string module_id, string user_id)
        {
            int maxRecordsInDatabase = 0;
            // Without a user it sorts by title for learners, otherwise by MyTrainingsAsc. Cursor 1
            // with page size -1 fetches every record from the start, and the total count is
            // discarded.
            return GetTrainings(mandator_id, module_id, null, user_id, null, null, null, false,
                BookingStatus.S00_ANY, (user_id == null) ? SortSpec.TitleForLearnersAsc : SortSpec.MyTrainingsAsc, 1, -1, ref maxRecordsInDatabase);
        }

        /// <summary>
        /// Select filtered training records for module specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <param name="year">Year when the training takes place/took place</param>
        /// <param name="user_id">The current user's id (if all trainings then this is NULL)</param>
        /// <param name="title">If not empty, exact match of %title%</param>
        /// <param name="created">Can be empty</param>
        /// <param name="status">If NULL, BookingStatus.ANY is used</param>
        /// <param name="sortSpec">If NULL, SortSpec.Title is used</param>
        /// <param name="cursorPos">If NULL, 1 is used</param>
        /// <param name="maxRecords">If NULL, 20 is used</param>
        /// <param name="maxRecordsInDatabase">A reference parameter is used because you can not return multiple values.</param>
        /// <returns></returns>
        public static DataTable GetTrainings(Guid mandator_id, string module_id, int? year, string user_id, string title, string created, BookingStatus status, SortSpec sortSpec, int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            // Forwards with no archived user and ignoreDate false.
            return GetTrainings(mandator_id, module_id, year, user_id, null, title, created, false, status, sortSpec, cursorPos, maxRecords, ref maxRecordsInDatabase);
        }

        /// <summary>
        /// Select filtered training records for module specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <param name="year">Year when the training takes place/took place</param>
        /// <param name="user_id">The current user's id (if all trainings then this is NULL)</param>
        /// <param name="archivedUser_id">The current archived user's id</param>
        /// <param name="title">If not empty, exact match of %title%</param>
        /// <param name="created">Can be empty</param>
        /// <param name="status">If NULL, BookingStatus.ANY is used</param>
        /// <param name="sortSpec">If NULL, SortSpec.Title is used</param>
        /// <param name="cursorPos">If NULL, 1 is used</param>
        /// <param name="maxRecords">If NULL, 20 is used</param>
        /// <param name="maxRecordsInDatabase">A reference parameter is used because you can not return multiple values.</param>
        /// <returns></returns>
        public static DataTable GetTrainings(Guid mandator_id, string module_id, int? year, string user_id, string archivedUser_id, string title, string created, BookingStatus status, SortSpec sortSpec, int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            // Forwards with ignoreDate false.
            return GetTrainings(mandator_id, module_id, year, user_id, archivedUser_id, title, created, false, status, sortSpec, cursorPos, maxRecords, ref maxRecordsInDatabase);
        }

        /// <summary>
        /// Select filtered training records for module specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <param name="year">Year when the training takes place/took place</param>
        /// <param name="user_id">The current user's id (if all trainings then this is NULL)</param>
		/// <param name="archivedUser_id">The current archived user's id</param>
		/// <param name="title">If not empty, exact match of %title%</param>
        /// <param name="created">Can be empty</param>
        /// <param name="ignoreDate">Ignores dates in which the training takes place when filtering</param>
        /// <param name="status">If NULL, BookingStatus.ANY is used</param>
        /// <param name="sortSpec">If NULL, SortSpec.Title is used</param>
        /// <param name="cursorPos">If NULL, 1 is used</param>
        /// <param name="maxRecords">If NULL, 20 is used</param>
        /// <param name="maxRecordsInDatabase">A reference parameter is used because you can not return multiple values.</param>
        /// <returns></returns>
		public static DataTable GetTrainings(Guid mandator_id, string module_id, int? year, string user_id, string archivedUser_id, string title, string created, bool ignoreDate, BookingStatus status, SortSpec sortSpec, int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            // Forwards with no training title filter and no start or end date bounds.
            return GetTrainings(mandator_id, module_id, year, user_id, archivedUser_id, title, created, ignoreDate, status, sortSpec, cursorPos, maxRecords, ref maxRecordsInDatabase, null);
        }

		public static DataTable GetTrainingsForUser(Guid mandator_id, Guid? module_id, List<int> targetGroupIds, bool isAuthorizedForAllTgsContent, int user_id, string title, int? year, BookingStatus status, SortSpec sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
		{
			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@mandator_id", mandator_id));
			parameters.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
			parameters.Add(new SqlParameter("@isAuthorizedForAllTgsContent", isAuthorizedForAllTgsContent));
			parameters.Add(new SqlParameter("@user_id", user_id));

			// Unlike GetTrainings, absent filters here are left out entirely, so the procedure's
			// own defaults apply to them.
			if (module_id.HasValue)
			{
				parameters.Add(new SqlParameter("@module_id", module_id.Value));
			}

			if (!string.IsNullOrEmpty(title))
		    {
				parameters.Add(new SqlParameter("@title", title));
		    }

			if (status != BookingStatus.S00_ANY)
			{
				parameters.Add(new SqlParameter("@status", status.ToString()));
			}

			if (year.HasValue)
			{
				parameters.Add(new SqlParameter("@year", year.Value));
			}

			parameters.Add(new SqlParameter("@sortOrder", (int)sortSpec));
			parameters.Add(new SqlParameter("@cursorPos", cursorPos));

            if (maxRecords.HasValue)
            {
                parameters.Add(new SqlParameter("@recordsPerPage", maxRecords));
            }

			// Output parameter; the incoming maxRecordsInDatabase is only its initial value and is
			// replaced by the parsed output below.
			parameters.Add(new SqlParameter("@recordsInDatabase", maxRecordsInDatabase) { Direction = ParameterDirection.Output });

			using (DbAccess access = new DbAccess())
			{
				// The count is reset before the call, so the caller's ref variable already holds 0
				// if the procedure throws.
				maxRecordsInDatabase = 0;
				DataTable table = access.GetDataSetRows("sp_GetTrainingsForUser", parameters).Tables[0];
				// @recordsInDatabase must stay the last parameter added, because the total is read
				// back through parameters.Last(). A parameter appended after it would be parsed in
				// its place. A NULL or non-numeric output leaves the count at 0.
				int.TryParse(parameters.Last().Value.ToString(), out maxRecordsInDatabase);
				return table;
			}
		}

        /// <summary>
        /// Select filtered training records for module specified by the ID
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="module_id"></param>
        /// <param name="year">Year when the training takes place/took place</param>
        /// <param name="user_id">The current user's id (if all trainings then this is NULL)</param>
		/// <param name="archivedUser_id">The current archived user's id</param>
		/// <param name="title">If not empty, exact match of %title%</param>
        /// <param name="created">Can be empty</param>
        /// <param name="ignoreDate">Ignores dates in which the training takes place when filtering</param>
        /// <param name="status">If NULL, BookingStatus.ANY is used</param>
        /// <param name="sortSpec">If NULL, SortSpec.Title is used</param>
        /// <param name="cursorPos">If NULL, 1 is used</param>
        /// <param name="maxRecords">If NULL, 20 is used</param>
        /// <param name="maxRecordsInDatabase">A reference parameter is used because you can not return multiple values.</param>
		/// <param name="trainingTitle_id">Id of training title into which the events are grouped</param>
		/// <param name="startDate">The start date an event has to have</param>
		/// <param name="endDate">The end date an event has to have</param>
		/// <returns></returns>
		public static DataTable GetTrainings(Guid mandator_id, string module_id, int? year, string user_id, string archivedUser_id, string title, string created, bool ignoreDate, BookingStatus status, SortSpec sortSpec, int cursorPos, int? maxRecords, ref int maxRecordsInDatabase, Guid? trainingTitle_id, DateTime? startDate = null, DateTime? endDate = null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            // Every filter is always sent. A -1 cursor becomes an Int parameter with no value set,
            // which SqlClient treats as "use the procedure's default".
            parameters.Add((cursorPos != -1) ? new SqlParameter("@cursorPos", cursorPos) : new SqlParameter("@cursorPos", SqlDbType.Int));
            // Both null and -1 mean no page size. The short GetTrainings overload passes -1 to
            // fetch everything.
            parameters.Add((maxRecords == null || maxRecords == -1) ? new SqlParameter("@recordsPerPage", SqlDbType.Int) : new SqlParameter("@recordsPerPage", maxRecords));
            // A lone "%" is treated like no title filter, since as a pattern it would match every
            // title anyway.
            parameters.Add((title != null && title != "" && title != "%") ? new SqlParameter("@title", title) : new SqlParameter("@title", SqlDbType.VarChar));
            parameters.Add(new SqlParameter("@sortOrder", (int)sortSpec));
			// created is sent as a string; any conversion to a date happens on the server.
			parameters.Add((created != null && created != "") ? new SqlParameter("@date", created) : new SqlParameter("@date", SqlDbType.DateTime));
            // null, an empty string and "-2" all mean no module filter.
            parameters.Add((module_id != null && module_id != "" && module_id != "-2") ? new SqlParameter("@module_id", module_id) : new SqlParameter("@module_id", SqlDbType.UniqueIdentifier));
            // The status is sent by its member name, for example "S30_BOOKED", not by its numeric
            // code. S00_ANY means no status filter.
            parameters.Add((status != BookingStatus.S00_ANY) ? new SqlParameter("@status", status.ToString()) : new SqlParameter("@status", SqlDbType.NVarChar));
            parameters.Add((user_id != null && user_id != "") ? new SqlParameter("@user_id", user_id) : new SqlParameter("@user_id", SqlDbType.Int));
			parameters.Add((archivedUser_id != null && archivedUser_id != "") ? new SqlParameter("@archived_user_id", archivedUser_id) : new SqlParameter("@archived_user_id", SqlDbType.Int));
            parameters.Add(new SqlParameter("@ignoreDate", ignoreDate ? 1 : 0));
			// Both null and -1 mean no year filter.
			parameters.Add((year == null || year == -1) ? new SqlParameter("@year", SqlDbType.Int) : new SqlParameter("@year", year));
			parameters.Add(trainingTitle_id.HasValue ? new SqlParameter("@trainingTitle_id", trainingTitle_id) : new SqlParameter("@trainingTitle_id", SqlDbType.UniqueIdentifier));

			// Unlike the filters above, the date bounds are omitted entirely when not given.
			if (startDate.HasValue)
			{
				parameters.Add(new SqlParameter("@startDate", startDate));
			}

			if (endDate.HasValue)
			{
				parameters.Add(new SqlParameter("@endDate", endDate));
			}

            DbAccess access = new DbAccess();

            DataSet ds = null;
            try
            {
                int retval = access.GetDataSetRows(out ds, "sp_GetTrainings", parameters);
                if (retval != 0)
                {
                    // This throws before maxRecordsInDatabase is reset, so on failure the caller's
                    // value is left unchanged.
                    throw new DatabaseException("sp_GetTrainings", retval);
                }

                maxRecordsInDatabase = 0;
                if (ds != null && ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        // The total comes from the TotalCount column of the first row, so each
                        // returned page row must carry it. An empty page leaves the count at 0.
                        maxRecordsInDatabase = WELRODOR.Utils.CommonHelper.GetInt(ds.Tables[0].Rows[0]["TotalCount"], 0);
                    }
                    return ds.Tables[0];
                } 
            }
            finally
            {
				if (ds != null)
				{
					ds.Dispose();
				}
                access.CloseConnection();
            }

            // This is reached only when the call succeeded but produced no result set.
            return null;
        }

        /// <summary>
        /// Fetches the user's training history rows; the connection is closed even when the call
        /// throws.
        /// </summary>
        public static DataTable GetTrainingsForHistory(Guid mandator_id, int user_id)
        {
            DbAccess access = new DbAccess();
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@user_id", user_id));

            try
            {
                return access.GetDataSetRows("sp_GetTrainingsForHistory", parameters).Tables[0];
            }
            finally
            {
                access.CloseConnection();
            }
        }

        /// <summary>
        /// Builds "title (start - end)" with short dates in cultureInfo's format, or "title
        /// (start)" when there is no end date. The row must contain title, startDate and endDate
        /// columns, or IsNull throws ArgumentException.
        /// </summary>
        public static string GetTitleFromRow(DataRow row, CultureInfo cultureInfo, string deletedHint = null)
        {
            //during registration proccess training object is not present, so request datarow directly
            string title = row.IsNull("title") ? "" : row["title"].ToString();
            // The end date is only shown when a start date exists; a row with only an end date
            // yields just the title.
            if (!row.IsNull("startDate"))
            {
                string startDate = ((DateTime)row["startDate"]).ToString("d", cultureInfo.DateTimeFormat);
                string endDate = row.IsNull("endDate") ? "" : " - " + ((DateTime)row["endDate"]).ToString("d", cultureInfo.DateTimeFormat);
                title = string.Format("{0} ({1}{2})", title, startDate, endDate);
            }
            // The hint is appended only when it is given, the row has the Deleted column, and that
            // column holds a value. A title without dates can still get it.
            if (!string.IsNullOrEmpty(deletedHint) && row.Table.Columns.Contains(BOItems.Columns.Deleted) && row[BOItems.Columns.Deleted] != DBNull.Value)
            {
                title += " " + deletedHint;
            }
            return title;
        }

        /// <summary>
        /// Get users assigned to a training
        /// </summary>
        /// <param name="current_user_id">The id of the current user</param>
        /// <param name="mandator_id"></param>
        /// <param name="multiMandator">Describes if the mandator login </param>
        /// <param name="training_id"></param>
        /// <param name="addByTitle">if false add by training, else by title</param>
        /// <param name="userName"></param>
        /// <param name="activeParticipants">Active participants have a status higher than invited but less than income</param>
        /// <param name="allPotentialParticipants">All no-established participants inclusive no-canceled people</param>
        /// <param name="onlyPassed"></param>
        /// <param name="sortOrder"></param>
        /// <param name="cursorPos"></param>
        /// <param name="maxRecords"></param>
        /// <param name="maxRecordsInDatabase"></param>
        /// <returns></returns>
        public static DataTable GetUsersForTraining(int current_user_id, Guid mandator_id, bool multiMandator, Guid? training_id, bool addByTitle, string userName, bool activeParticipants, bool allPotentialParticipants, bool onlyPassed, BOUser.SortSpec sortOrder, int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            // Forwards to the wider overload with no hotel filter, an empty Guid list and a null
            // final argument, passing cursor and page size through unchanged.
            return GetUsersForTraining(current_user_id, mandator_id, multiMandator, training_id, null, addByTitle, false, userName, false, userName, true, null, true, null, activeParticipants, allPotentialParticipants, onlyPassed, false, null, new List<Guid>(), null, true, false, sortOrder, cursorPos, maxRecords, ref maxRecordsInDatabase, null);
        }

        /// <summary>
        /// Get users assigned to a training
        /// </summary>
        /// <param name="current_user_id">The id of the current user</param>
        /// <param name="mandator_id"></param>
		/// <param name="multiMandator">Describes if the mandator login</param>
        /// <param name="training_id"></param>
        /// <param name="hotel_id">An optional filter parameter for booked hotel</param>
        /// <param name="userNameIgnore"></param>
        /// <param name="userName"></param>
        /// <param name="logonNameIgnore"></param>
        /// <param name="logonName"></param>
        /// <param name="departmentIgnore"></param>
        /// <param name="department"></param>
        /// <param name="officeIgnore"></param>
        /// <param name="office"></param>
        /// <param name="activeParticipants"></param>
        /// <param name="allPotentialParticipants">All no-established participants inclusive no-canceled people</param>
        /// <param name="onlyPassed"></param>
        /// <param name="sortOrder"></param>
        /// <param name="cursorPos"></param>
        /// <param name="maxRecords"></param>
        /// <param name="maxRecordsInDatabase"></param>
        /// <returns></returns>
        public static DataTable GetUsersForTraining(int current_user_id, Guid mandator_id, bool multiMandator, Guid? training_id, Guid? hotel_id,
            bool userNameIgnore, string userName, bool logonNameIgnore, string logonName, bool departmentIgnore, string department, bool officeIgnore, string office,
            bool activeParticipants, bool allPotentialParticipants, bool onlyPassed, BOUser.SortSpec sortOrder, int cursorPos, int maxRecords, ref int maxRecordsInDatabase)
        {
            // Forwards to the wider overload with an empty Guid list and a null final argument,
            // passing the filters and paging through unchanged.
            return GetUsersForTraining(current_user_id, mandator_id, multiMandator, training_id, hotel_id, true, userNameIgnore, userName, logonNameIgnore, logonName, departmentIgnore, department, officeIgnore, office, activeParticipants, allPotentialParticipants, onlyPassed, false, null, new List<Guid>(), null, true, false, sortOrder, cursorPos, maxRecords, ref maxRecordsInDatabase, null);
        }
        #endregion

    }
}
