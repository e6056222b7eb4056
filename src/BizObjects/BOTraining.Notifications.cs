using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.DataAccess;
using DbUtil = Veldabex.DataAccess.DbUtil;
using Veldabex.Core.Enums;
using Veldabex.BizObjects;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Zusammenfassung für BOTraining.
	/// </summary>
	public partial class BOTraining
	{
        /// <summary>
        /// Retuns a Datatable with all modules the user has trainings in.
        /// </summary>
        /// <param name="user_id">User id</param>
        /// <param name="mandator_id">Mandator id</param>
        /// <returns></returns>
        public static DataTable GetModulesWithTrainingsForUser(int user_id, Guid mandator_id)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@user_id", user_id));
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            DataTable dt;

            try
            {
                dt = conn.GetDataSetRows("sp_GetModulesWithTrainingsForUser", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
            return dt;
        }

        public static DataTable GetTrainingPollsForUser(int user_id)
        {
            var conn = new DbAccess();
            DataTable dt = null;

            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@user_id", user_id)
            };

            try
            {
                dt = conn.GetDataSetRows("sp_GetTrainingPollsForUser", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }

            return dt;
        }

        public static DataTable GetTrainingsForTrainingTitle(Guid mandatorId, bool multiMandator,  Guid trainingTitleId, int userId, bool? hidePastEvents = null, Guid? moduleId = null)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@mandator_id", mandatorId));
            pars.Add(new SqlParameter("@trainingTitle_id", trainingTitleId));
            pars.Add(new SqlParameter("@user_id", userId));
            pars.Add(new SqlParameter("@multiMandator", multiMandator ? 1 : 0));
            if (hidePastEvents.HasValue)
            {
                pars.Add(new SqlParameter("@hidePastEvents", hidePastEvents.Value ? 1 : 0));
            }
            if (moduleId != null && moduleId.HasValue)
            {
                pars.Add(new SqlParameter("@module_id", moduleId));
            }

            try
            {
                return conn.GetDataSetRows("sp_GetTrainingsForTrainingTitle", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// For the id filters, Guid.Empty is treated like null, and an empty department like null.
        /// In both cases the parameter is left out and the procedure default applies.
        /// </summary>
        public static DataTable GetActiveParticipants(int currentUserId, Guid? mandator_id, Guid? training_id, Guid? title_id, Guid? trainer_id, string department, DateTime? startDate, DateTime? endDate, List<Guid> orgUnitIds, bool includeOnlyOULeafManagers, List<int> targetGroupIds, bool perUserTraining, bool allUsers)
        {
            var conn = new DbAccess();
            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUserId },
            };
            if (mandator_id != null && mandator_id != Guid.Empty)
            {
                pars.Add(new SqlParameter("@mandator_id", mandator_id));
            }
            if (training_id != null && training_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@training_id", training_id.Value));
            }
            if (title_id != null && title_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@title_id", title_id.Value));
            }
            if (trainer_id != null && trainer_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@trainer_id", trainer_id.Value));
            }
            if (!string.IsNullOrEmpty(department))
            {
                pars.Add(new SqlParameter("@department", department));
            }
            if (startDate != null)
            {
                pars.Add(new SqlParameter("@startDate", startDate.Value));
            }
            if (endDate != null)
            {
                pars.Add(new SqlParameter("@endDate", endDate.Value));
            }

            // Both flags go as 1 or 0 ints, while @childManagersOnly below is sent as a bool.
            pars.Add(new SqlParameter("@perUserTraining", Convert.ToInt32(perUserTraining == true ? 1 : 0)));
            pars.Add(new SqlParameter("@allUsers", Convert.ToInt32(allUsers == true ? 1 : 0)));
            pars.Add(DbUtil.Param("@orgUnitIds", orgUnitIds));
            pars.Add(DbUtil.Param("@targetGroupIds", targetGroupIds));
            pars.Add(new SqlParameter("@childManagersOnly", includeOnlyOULeafManagers));

            try
            {
                return conn.GetDataSetRows("sp_GetActiveParticipantCount", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }

        }

        public static DataTable GetContactPersons(Guid training_id)
        {
            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", training_id)
            };
            using (DbAccess conn = new DbAccess())
            {
                return conn.GetDataSetRows("sp_GetTrainingContactPersons", pars).Tables[0];
            };
        }

        /// <summary>
        /// Replaces the training's contact persons. All of them are removed first, then each id in
        /// users is applied with one call each on the same connection. An empty list leaves the
        /// training with none. If a call fails partway, only the persons applied before it remain.
        /// </summary>
        public static void UpdateContactPersonsToTrainingEvent(Guid training_id, List<int> users)
        {
            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", training_id)
            };
            using (DbAccess conn = new DbAccess())
            {
                conn.Execute("sp_RemoveContactPersonsFromTraining", pars);

                foreach (var user in users)
                {
                    // New SqlParameter instances are created for every call, because ADO.NET does
                    // not allow one SqlParameter to belong to two parameter collections at once.
                    pars = new List<SqlParameter>()
                    {
                        new SqlParameter("@training_id", training_id),
                        new SqlParameter("@user_id", user)
                    };
                    conn.Execute("sp_ApplyContactPersonToTraining", pars);
                }
            };
        }

        public static DataTable GetFeedbackSessions(Guid? mandator_id, Guid? training_id, Guid? title_id, Guid? trainer_id, string department, DateTime? startDate, DateTime? endDate)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            // Guid.Empty is treated like null here as well: the filter parameter is then not sent.
            if (mandator_id != null && mandator_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@mandator_id", mandator_id));
            }
            if (training_id != null && training_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@training_id", training_id.Value));
            }
            if (title_id != null && title_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@title_id", title_id.Value));
            }
            if (trainer_id != null && trainer_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@trainer_id", trainer_id.Value));
            }
            if (!string.IsNullOrEmpty(department))
            {
                pars.Add(new SqlParameter("@department", department));
            }
            if (startDate != null)
            {
                pars.Add(new SqlParameter("@startDate", startDate.Value));
            }
            if (endDate != null)
            {
                pars.Add(new SqlParameter("@endDate", endDate.Value));
            }

            try
            {
                return conn.GetDataSetRows("sp_GetFeedbackSessions", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        public static DataTable GetDepartments(Guid? mandator_id, Guid? title_id, Guid? trainer_id) {
            List<SqlParameter> pars = new List<SqlParameter>();

            // Guid.Empty is treated like null: the filter parameter is then not sent.
            if (mandator_id != null && mandator_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@mandator_id", mandator_id));
            }
            if (title_id != null && title_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@title_id", title_id.Value));
            }
            if (trainer_id != null && trainer_id != System.Guid.Empty)
            {
                pars.Add(new SqlParameter("@trainer_id", trainer_id.Value));
            }

            DbAccess conn = new DbAccess();

            try
            {
                DataSet ds = null;
                conn.GetDataSetRows(out ds, "sp_GetDepartmentsFromTitles", pars);

                // Returns null when the procedure yields no table.
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }

                return null;
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Initializes the trainings notifications with the provided values. 
        /// </summary>
        /// <param name="mandator_id">Mandator Id</param>
        /// <param name="workflowType">One of the workflow types enum</param>
        /// <param name="notificationTypes">List of notification types to be updated</param>
        /// <param name="multiMandator">True if the mandator process multiple mandators</param>
        public static void InitializeTrainingNotifications(Guid mandator_id, WorkflowType workflowType, List<NotificationType> notificationTypes, bool multiMandator)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            pars.Add(new SqlParameter("@workflowType", (int)workflowType));
            // The notification types are sent as a single list parameter built from
            // GetNotificationTypeList.
            pars.Add(DbUtil.Param("@tblNotificationTypeIDs", GetNotificationTypeList(notificationTypes)));
            pars.Add(new SqlParameter("@multiMandator", multiMandator));

            try
            {
                conn.Execute("sp_InitializeTrainingNotifications", pars);
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Called when a notification is handled with a specific action. The timestamps in the trainingnotifications table
        /// get updated for all mandators.
        /// </summary>
        /// <param name="training_id">Training id</param>
        /// <param name="notificationType">Type of notification which has been handled (one of the enum values)</param>
        /// <param name="action">Notification action (one of the enum values)</param>
        public static void NotificationHandled(Guid training_id, NotificationType notificationType, NotificationAction action, bool requiresParticipation)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@training_id", training_id));
            pars.Add(new SqlParameter("@notificationType_id", (int)notificationType));
            pars.Add(new SqlParameter("@notificationAction", (int)action));
            pars.Add(new SqlParameter("@requiresParticipation", requiresParticipation));
            try
            {
                conn.Execute("sp_NotificationHandled", pars);
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Called when a notification is handled with a sent notification action for a single mandator. 
        /// </summary>
        /// <param name="training_id">Training id</param>
        /// <param name="mandator_id">Mandator id</param>
        /// <param name="notificationType">Type of notification which has been handled (one of the enum values)</param>
        /// <remarks>
        /// Is used if the handled notification should not be send for all of the mandators.
        /// </remarks>
        public static void NotificationHandledMandator(Guid training_id, Guid mandator_id, NotificationType notificationType)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@training_id", training_id));
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            pars.Add(new SqlParameter("@notificationType_id", (int)notificationType));
            try
            {
                conn.Execute("sp_NotificationHandledMandator", pars);
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Performs the notification and logging of all trainings as a cyclic database background job. 
        /// This method is NOT supposed to be invoked by webserver code (except within the remote logging library)!
        /// The time values are interval definitions in weeks or just days.
        /// </summary>
        /// <param name="mandator_id">Mandator Id</param>
        /// <param name="workflowType">Workflow type enum value</param>
        /// <param name="seatsWeeks">Weeks for seats warning (useful if the trainer should take care of the available seats of his training)</param>
        /// <param name="participantsListDays">Days for participants list (should be delivered to each trainer a few days before the start of the training) </param>
        /// <param name="autoReleaseWarningWeeks">Weeks for auto-release warning (to notify person in charge about automatic release of reservations a week ahead)</param>
        /// <param name="bookedParticipantsWeeks">Weeks for inform mandator about number of attendees shortly before end of daadline</param>
        /// <param name="trainerInfoWeeks">Weeks until trainer gets an accurate info about his training</param>
        /// <param name="preconditionsNotMetFirstWeeks">Weeks until the first notification is triggered when booking preconditions were not met <remarks>This value should be one week less than the value of preconditionsNotMetLastWeeks; if this value is 0 (zero) notifications will be inactive</remarks></param>
        /// <param name="preconditionsNotMetLastWeeks">Weeks until last notification is triggered when booking preconditions were not met.<remarks>This value should be one week more than the value of preconditionsNotMetFirstWeeks; if this value is 0 (zero) notifications will be inactive</remarks></param>
        /// <param name="requieresParticipation">boolean value indicating if the training requires active participation of communication skills</param>
        /// <param name="eventFeedbackStartDate">Necessary date to determine which pastevents will receive instructional design evaluation notifications in the past</param>
        /// <returns></returns>
        public static DataTable HandleTrainingNotifications(Guid mandator_id, WorkflowType workflowType, int seatsWeeks, int participantsListDays, int autoReleaseWarningWeeks, int bookedParticipantsWeeks, int trainerInfoWeeks, int feedbackReminder, int preconditionsNotMetFirstWeeks, int preconditionsNotMetLastWeeks, bool requieresParticipation, DateTime? eventFeedbackStartDate = null)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            pars.Add(new SqlParameter("@workflowType", (int)workflowType));
            pars.Add(new SqlParameter("@seatsWeeks", seatsWeeks));
            pars.Add(new SqlParameter("@participantsListDays", participantsListDays));
            pars.Add(new SqlParameter("@autoReleaseWarningWeeks", autoReleaseWarningWeeks));
            pars.Add(new SqlParameter("@bookedParticipantsWeeks", bookedParticipantsWeeks));
            pars.Add(new SqlParameter("@trainerInfoWeeks", trainerInfoWeeks));
            pars.Add(new SqlParameter("@feedbackReminder", feedbackReminder));
            pars.Add(new SqlParameter("@preconditionsNotMetFirstWeeks", preconditionsNotMetFirstWeeks));
            pars.Add(new SqlParameter("@preconditionsNotMetLastWeeks", preconditionsNotMetLastWeeks));
            pars.Add(new SqlParameter("@requieresParticipation", requieresParticipation));

            // @eventFeedbackStartDate is sent only when a date is given. Otherwise the procedure
            // default applies.
            if (eventFeedbackStartDate != null)
            {
                pars.Add(new SqlParameter("@eventFeedbackStartDate", eventFeedbackStartDate));
            }

            try
            {
                return conn.GetDataSetRows("sp_HandleTrainingNotifications", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        public static DataTable GetUsersForTrainingTestStatus(Guid training_id, Guid mandator_id, bool usersForAllMandators, int language)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@training_id", training_id));
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            pars.Add(new SqlParameter("@usersForAllMandators", usersForAllMandators ? 1 : 0));
            pars.Add(new SqlParameter("@language", language));

            try
            {
                return conn.GetDataSetRows("sp_GetUsersForTrainingTestStatus", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Retrieves users Email and data for feedback notifications
        /// </summary>
        /// <param name="training_id">training id</param>
        /// <param name="mandator_id">mandator id</param>
        /// <param name="usersForAllMandators">if the users should be retrieved for all mandators</param>
        /// <param name="notificationType">notification type</param>
        /// <param name="requieresParticipation">determine if the DB must verify the status of chat participation of the users in requested training</param>
        /// <returns></returns>
        public static DataTable GetTrainingUsersFeedbackStatus(Guid training_id, Guid mandator_id, bool usersForAllMandators, NotificationType notificationType, bool requieresParticipation)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@training_id", training_id));
            pars.Add(new SqlParameter("@mandator_id", mandator_id));
            pars.Add(new SqlParameter("@usersForAllMandators", usersForAllMandators ? 1 : 0));
            pars.Add(new SqlParameter("@notificationType_id", Convert.ToInt32(notificationType)));
            pars.Add(new SqlParameter("@requieresParticipation", requieresParticipation));

            try
            {
                return conn.GetDataSetRows("sp_GetTrainingUsersFeedbackStatus", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        public static DataTable GetTrainingUsersEventFeedbackStatus(Guid training_id, NotificationType notificationType)
        {
            var conn = new DbAccess();

            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", training_id),
                new SqlParameter("@notificationType_id", Convert.ToInt32(notificationType))
            };

            // Any failure is logged and turned into a null result, so callers must handle null as
            // well as an empty table.
            try
            {
                return conn.GetDataSetRows("sp_GetTrainingUsersTrainingFeedbackStatus", pars).Tables[0];
            }
            catch (Exception ex)
            {
                log.Error($"Exception executing sp_GetTrainingUsersTrainingFeedbackStatus for getting the list of users to receive the training feedback notification: {ex}");

                return null;
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        public static void RemoveAssignedUsersToTrainingHotel(Guid training_id, Guid hotel_id)
        {
            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", training_id),
                new SqlParameter("@hotel_id", hotel_id)
            };

            using (var conn = new DbAccess())
            {
                conn.Execute("sp_RemoveAssignedUsersToTrainingHotel", pars);
            }
        }
        public static void SetTrainingHostNightDates(Guid trainingId, int? userId, Guid? trainerId, bool required, DateTime? nightStartDate, DateTime? nightEndDate, Guid hotelId)
        {
            DbAccess conn = new DbAccess();

            List<SqlParameter> pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@training_id", trainingId));
            // @user_id and @trainer_id are each sent only when supplied.
            if (userId.HasValue)
            {
                pars.Add(new SqlParameter("@user_id", userId.Value));
            }
            if (trainerId.HasValue)
            {
                pars.Add(new SqlParameter("@trainer_id", trainerId.Value));
            }

            pars.Add(new SqlParameter("@required", required));
            pars.Add(new SqlParameter("@nightStartDate", nightStartDate));
            pars.Add(new SqlParameter("@nightEndDate", nightEndDate));

            // Guid.Empty means no hotel, and @hotel_id is then left out.
            if(hotelId != Guid.Empty)
                pars.Add(new SqlParameter("@hotel_id", hotelId));

            try
            {
                conn.Execute("sp_SetTrainingHostNightDates", pars);
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        public static void RemoveTrainingHostNightDates(Guid trainingId, int userId)
        {
            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@training_id", trainingId),
                new SqlParameter("@user_id", userId)
            };

            using (var conn = new DbAccess())
            {
                // Failures are logged with the message only, without the stack trace, and are not
                // rethrown.
                try
                {
                    conn.Execute("sp_RemoveTrainingHostNightDates", pars);
                }
                catch (Exception ex)
                {
                    log.Error("Error occurred in method RemoveTrainingHostNightDates from BOTraining.\n" + ex.Message);
                }
            }
        }

        public static DataTable GetUserTrainingsWithOpenFeedback(Guid mandator_id, int user_id, bool trainingsRequireParticipationForPoll)
        {
            DbAccess conn = new DbAccess();

            var pars = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@trainingsRequireParticipationForPoll", trainingsRequireParticipationForPoll)
            };

            try
            {
                return conn.GetDataSetRows("sp_GetUserTrainingsWithOpenFeedback", pars).Tables[0];
            }
            finally
            {
                conn.CloseConnection();
            }
        }

        /// <summary>
        /// Return a list of trainers (formatted firstname + lastname) for the given training id
        /// </summary>
        /// <param name="trainingId"></param>
        /// <param name="anonymizedTrainerName"></param>
        /// <returns></returns>
        public static List<string> BuildTrainersList(Guid trainingId, string anonymizedTrainerName = null)
        {
            // Trainers whose "deleted" column is not null are renamed only when
            // anonymizedTrainerName is given. The rows of the table returned by SelectForTraining
            // are changed in place. An anonymized entry keeps the separator: "Former trainer"
            // becomes "Former trainer " with a trailing space.
            var trainers = BOTrainers.SelectForTraining(trainingId);

            var trainerNames = new List<string>();
            foreach (DataRow dr in trainers.Rows)
            {
                if (!dr.IsNull("deleted") && anonymizedTrainerName != null)
                {
                    dr["firstname"] = anonymizedTrainerName;
                    dr["lastname"] = string.Empty;
                }
                trainerNames.Add(string.Format("{0} {1}", dr["firstname"], dr["lastname"]));
            }

            return trainerNames;
        }

        /// <summary>
        /// Return a DataTable containing a list of all participants (users)
        /// </summary>
        /// <param name="mandatorId"></param>
        /// <param name="trainingId"></param>
        /// <param name="canSeeUsersOfAllMandators"></param>
        /// <param name="languageId">language used</param>
        /// <param name="userNameIgnore"></param>
        /// <param name="userName"></param>
        /// <param name="departmentIgnore"></param>
        /// <param name="department"></param>
        /// <param name="postalAddressIgnore"></param>
        /// <param name="postalAddress"></param>
        /// <returns></returns>
        public static DataTable BuildParticipantsList(int current_user_id, BOUser.SortSpec sortSpec, Guid mandatorId, Mandator mandator, int languageId, Guid trainingId, bool canSeeUsersOfAllMandators, bool userNameIgnore, string userName, bool departmentIgnore, string department, bool postalAddressIgnore, string postalAddress, BOTraining.WorkflowType workflowType, bool activeParticipants)
        {
            int rowCounter = 0;
            var users = GetUsersForTraining(current_user_id , mandatorId, canSeeUsersOfAllMandators,
                        trainingId, null, userNameIgnore, userName, userNameIgnore, userName,
                        departmentIgnore, department, postalAddressIgnore, postalAddress,
                        activeParticipants, false, false,
                        sortSpec, 1, 1000, ref rowCounter);

            // ExportForMail with pdfExporterAvailable true makes exportActive false, so the custom
            // columns carry their configured content rather than blanks.
            return FormatParticipantsList(mandator, languageId, users, ExportActionType.ExportForMail, true);
        }

        /// <summary>
        /// Formats the participants users by removing the additional user on each userclass since the function that retrieves the parcipants 
        /// shows the users with empty actionclass, removes the columns that aren't being shown on the web but that are available on the
        /// database, adds the good caption on each column and removes the additional user of the table.
        /// </summary>
        public static DataTable FormatParticipantsList(Mandator mandator, int languageId, DataTable dtUsers, ExportActionType exportType, bool pdfExporterAvailable)
        {
            dtUsers.TableName = "Participants";

            // The filter below keeps only rows whose actionclass_id is at least 20 and is neither
            // 40 nor 50. For example, ids 10, 20, 30, 40 leave 20 and 30. If no row qualifies, the
            // table is kept unfiltered, because CopyToDataTable throws on an empty sequence.
            int i = dtUsers.Rows.Count - 1;

            // remove the additional line on the users table due to the user_class attribute that has no actionclass in it.
            dtUsers = dtUsers.AsEnumerable().Any(user => user.Field<int>("actionclass_id") != 40 && user.Field<int>("actionclass_id") != 50 && user.Field<int>("actionclass_id") >= 20 ) ? dtUsers.AsEnumerable().Where(user => user.Field<int>("actionclass_id") != 40 && user.Field<int>("actionclass_id") != 50 && user.Field<int>("actionclass_id") >= 20).CopyToDataTable() : dtUsers;
            
            // The configured column list decides both which columns remain and in what order they
            // appear.
            var columns = mandator.VeldabexSettings.AdminTool.DefaultValues.TrainingParticipantListPrint.ParticipantColumnList();
            
            var columnCaptions = new Dictionary<string, string>()
            {
                { "employeeId", mandator.ResourceString(languageId, "AdminTool.Teilnehmer.Label.Martikelnummer")},
                { "blocked", mandator.ResourceString(languageId, "AdminTool.General.Caption.User.Blocked")},
                { "logon", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Login")},
                { "firstname", mandator.ResourceString( languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Firstname")},
                { "lastname", mandator.ResourceString(languageId, "AdminTool.General.Label.Name")},
                { "registernumber", mandator.ResourceString(languageId, "AdminTool.General.Caption.User.ExternalID") },
                { "mandator", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Mandator")},
                { "mandator_name", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Mandator")},
                { "data1", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.PersonID")},
                { "division", mandator.ResourceString(languageId, "AdminTool.General.Caption.Division")},
                { "office", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Office")},
                { "companyAD", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Company")},
                { "birthday", mandator.ResourceString(languageId, "AdminTool.Teilnehmer.Label.Geburtstag")},
                { "statusDate", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.StatusDate")},
                { "statusCode", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Status")},
                { "email", mandator.ResourceString(languageId, "AdminTool.Inhalt.Trainings.UserList.Caption.Email")}
            };

            // The loop runs backwards so that RemoveAt does not shift columns that have not been
            // visited yet. Every kept column must have a key in columnCaptions; otherwise the
            // lookup throws KeyNotFoundException.
            for (i = dtUsers.Columns.Count - 1; i >= 0; i--)
            {
                if (!columns.Contains(dtUsers.Columns[i].ColumnName))
                {
                    dtUsers.Columns.RemoveAt(i);
                }
                else
                {
                    dtUsers.Columns[i].Caption = columnCaptions[dtUsers.Columns[i].ColumnName];
                }
            }

            // j advances only for columns that are present, so configured names missing from the
            // table leave no gaps. For example, with email, firstname, phone, lastname configured
            // and phone absent, the ordinals become 0, 1 and 2.
            int j = 0;
            foreach (var column in columns)
            {
                if (dtUsers.Columns.Contains(column))
                {
                    dtUsers.Columns[column].SetOrdinal(j);
                    j++;
                }
            }



            // this adds the custom columns
            for (int k = 1; k <= mandator.UseNonDataColumnsParticipants; k++)
            {
                // k runs from 1 to UseNonDataColumnsParticipants inclusive, adding customColumn1,
                // customColumn2 and so on. A value of 0 or less adds none.
                string fieldName = string.Format("customColumn{0}", k);
                string resourcePathColumn = string.Format("AdminTrainingEvent.ParticipantsList.CustomColumn.Label.{0}", k);
                string resourcePathColumnContent = string.Format("AdminTrainingEvent.ParticipantsList.CustomColumn.Content.{0}", k);

                string columnName = mandator.ResourceString(languageId, resourcePathColumn);
                string columnContent = mandator.ResourceString(languageId, resourcePathColumnContent);

                DataColumn newColumn = new DataColumn(fieldName);
                // An empty resource label falls back to the field name, for example customColumn1.
                newColumn.Caption = string.IsNullOrEmpty(columnName) ? fieldName : columnName;

                // Cells are blank for a plain Export, or for ExportForMail without a PDF exporter.
                // In every other case each row gets the configured content as its default value.
                bool exportActive = ((exportType == ExportActionType.Export) || (exportType == ExportActionType.ExportForMail && !pdfExporterAvailable));
                newColumn.DefaultValue = exportActive ? string.Empty : columnContent.ToString();

                dtUsers.Columns.Add(newColumn);
            }

            return dtUsers;
        }
    }
}
