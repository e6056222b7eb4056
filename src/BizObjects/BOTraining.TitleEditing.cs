using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WELRODOR.Utils;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Utils;
using System.Net.Http;
using System.Text.Json;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects
{
	public partial class BOTraining
	{
        #region Getting Data

        /// <summary>
        /// Returns the number of seats for the specified training.
        /// </summary>
        /// <param name="mandator_id">Mandator</param>
        /// <param name="training_id">Identifier</param>
        /// <returns>Number of seats</returns>
        public static int GetTotalSeatsForTraining(Guid mandator_id, Guid training_id)
        {
            var parameters = new DynamicParameters(new
            {
                mandator_id = mandator_id,
                training_id = training_id
            });

            // Open connection
            using var connection = new SqlConnection(Database.SqlConnString);
            connection.Open();

            // With no row returned, QueryFirstOrDefault yields 0 for this int result.
            return connection.QueryFirstOrDefault<int>(sql: "SELECT  dbo.fn_GetTrainingMaxParticipants(@mandator_id, @training_id, 1)", param: parameters, transaction: null, commandTimeout: Database.CommandTimeout, commandType: CommandType.Text);
        }

        /// <summary>
        /// Returns a list of the free seats for each org unit for a given event.
        /// </summary>
        /// <param name="training_id">Identifier of the event.</param>
        /// <param name="multimandator">Flag that indicates if the trainings are multimandator.</param>
        /// <returns>List of the free seats per org units for the specified event.</returns>
        public static DataTable GetTrainingFreeSeatsPerOrgUnits(Guid training_id, bool multimandator)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@training_id", training_id));
            // The flag is sent as the integer 1 or 0, not as a bit.
            parameters.Add(new SqlParameter("@multimandator", multimandator ? 1 : 0));

            using (DbAccess dbAccess = new DbAccess())
            {
                var dataset = dbAccess.GetDataSetRows("sp_GetTrainingFreeSeatsPerOrgUnits", parameters);

                // Callers must handle null when the procedure returns no data set or no tables.
                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a list of the registered seats for each org unit for a given event.
        /// </summary>
        /// <param name="training_id">Identifier of the event.</param>
        /// <param name="multimandator">Flag that indicates if the trainings are multimandator.</param>
        /// <returns>List of the registered seats per org units for the specified event.</returns>
        public static DataTable GetTrainingRegisteredSeatsPerOrgUnits(Guid training_id, bool multimandator)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@training_id", training_id));
            parameters.Add(new SqlParameter("@multimandator", multimandator ? 1 : 0));

            using (DbAccess dbAccess = new DbAccess())
            {
                var dataset = dbAccess.GetDataSetRows("sp_GetTrainingRegisteredSeatsPerOrgUnits", parameters);

                // Null is returned when there is no data set or no table. An empty table is
                // returned as is.
                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a list of the seats for each org unit for a given event or title.
        /// </summary>
        /// <param name="mandator_id">Identifier of the mandator.</param>
        /// <param name="training_id">Identifier of the event.</param>
        /// <param name="trainingTitle_id">Identifier of the event title.</param>
        /// <param name="user">Currently logged on user</param>
        /// <param name="getAll">Flag if all items should be requested regardless of multimandator option and their functions</param>
        /// <returns>List of the seats per org units for the specified event.</returns>
        public static DataTable GetTrainingSeatsCountOrgUnit(Guid? mandator_id, Guid? training_id, Guid trainingTitle_id, AppUser user, bool getAll = false)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // A null or empty mandator is left out entirely, so the procedure's own default for
            // @mandator_id applies.
            if (mandator_id != null && !mandator_id.Equals(Guid.Empty))
            {
                parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            }

            // Only null leaves the event out. Guid.Empty is sent as a real value, unlike the
            // mandator check above.
            if (training_id != null)
            {
                parameters.Add(new SqlParameter("@training_id", training_id));
            }

            parameters.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));

            // @user_id is sent only for a known user. Without one, the two flags below are forced
            // to 1.
            if (user != null)
                parameters.Add(new SqlParameter("@user_id", user.UserId));
            // The all-mandators flag is 1 when getAll is set or there is no user. Otherwise the
            // user needs both the mandator's multi-mandator option and the
            // organizer-for-all-mandators function. Having only one of them gives 0.
            parameters.Add(new SqlParameter("@hasFunctionForAllMandators", getAll || user == null || (user.Mandator.TrainingsMultiMandator && user.HasFunction(Function.FcnIsOrganizerForAllMandators)) ? 1 : 0));
            // This flag depends only on getAll, a missing user or the organizer-for-all-org-units
            // function. The multi-mandator option plays no part here.
            parameters.Add(new SqlParameter("@hasFunctionForAllOrgUnits", getAll || user == null || user.HasFunction(Function.FcnIsOrganizerForAllOrgUnits) ? 1 : 0));

            // Unlike the two flags above, getAll does not affect this value. With no user it is
            // always 0, so a getAll call without a user still runs in single-mandator mode.
            parameters.Add(new SqlParameter("@multimandator", (user == null || !user.Mandator.TrainingsMultiMandator) ? 0 : 1));

            using (DbAccess dbAccess = new DbAccess())
            {
                var dataset = dbAccess.GetDataSetRows("sp_GetTrainingSeatsCountOrgUnit", parameters);

                if (dataset != null && dataset.Tables.Count > 0)
                {
                    // Only the first result table is used; any further tables are ignored.
                    return dataset.Tables[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the required / planned seats for each mandator/orgunit of a training
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="trainingTitle_id"></param>
        /// <returns></returns>
        public static DataTable SelectNeededSeats(Guid mandator_id, Guid trainingTitle_id)
        {

            DbAccess dataAccess = new DbAccess();
            List<SqlParameter> queryParams = new List<SqlParameter>();

            // Guid.Empty means no filter, so that parameter is not sent at all.
            if (mandator_id != Guid.Empty)
            {
                queryParams.Add(new SqlParameter("@mandator_id", mandator_id));
            }
            if (trainingTitle_id != Guid.Empty)
            {
                queryParams.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));
            }

            DataSet dataset = null;

            // The finally block closes the connection on both the success and the exception path.
            try
            {
                dataset = dataAccess.GetDataSetRows("sp_GetTrainingTitlesMandatorsNeededSeats", queryParams);
                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }
            finally
            {
                // The table is returned before the finally runs. Disposing the data set does not
                // remove its rows, so the caller still gets the filled table.
                dataset?.Dispose();
                dataAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Returns the addtional/advanced seats for each mandator/orgunit of all events of a training
        /// </summary>
        /// <param name="mandator_ids"></param>
        /// <param name="trainingTitle_id"></param>
        /// <returns></returns>
        public static DataTable GetTrainingEventsMandatorsSeats(List<Guid> mandator_ids, Guid trainingTitle_id)
        {

            DbAccess dataAccess = new DbAccess();
            List<SqlParameter> queryParams = new List<SqlParameter>();

            // The whole list goes to the procedure as one parameter built by DbUtil.Param.
            queryParams.Add(DbUtil.Param("@mandator_ids", mandator_ids));
            queryParams.Add(new SqlParameter("@trainingTitle_id", trainingTitle_id));

            DataSet dataset = null;

            try
            {
                dataset = dataAccess.GetDataSetRows("sp_GetTrainingEventsMandatorsSeats", queryParams);
                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }
            finally
            {
                dataset?.Dispose();
                dataAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Gets the organizational unit with most available seats for the specified user and event.
        /// </summary>
        /// <param name="user_id">Identifier of the user.</param>
        /// <param name="training_id">Identifier of the event.</param>
        /// <returns>Identifier of the organizational unit with most available seats for the specified user and event.</returns>
        public static Guid? GetOuWithMostSeatsAvailable(int user_id, Guid training_id)
        {
            var parameters = new DynamicParameters(new
            {
                user_id = user_id,
                training_id = training_id
            });

            // Open connection
            using var connection = new SqlConnection(Database.SqlConnString);
            connection.Open();

            // The first column of the first row is mapped to the result. No row gives null.
            return connection.QueryFirstOrDefault<Guid?>("SELECT * FROM dbo.fn_GetOuWithMostSeatsAvailable(@user_id, @training_id)", parameters, null, Database.CommandTimeout, CommandType.Text);
        }
        #endregion


        #region Insert, Update
        /// <summary>
        /// Apply multiple trainings (a text containing a comma delimited list of seminar IDs) to a seminar (curriculum).
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="trainingIDs"></param>
        /// <returns></returns>
        public static int ApplyTrainingsToModule(string moduleID, string trainingIDs)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@module_id", moduleID));
            // Null, an empty string and the literal text '{}' including its single quotes all
            // count as an empty list. For these, the parameter is typed NVarChar and given no
            // value.
            parameters.Add((trainingIDs != null && trainingIDs != "" && trainingIDs != "\'{}\'") ? new SqlParameter("@trainings_id_list", trainingIDs) : new SqlParameter("@trainings_id_list", SqlDbType.NVarChar));

            DbAccess dataAccess = new DbAccess();
            // The value -1 is overwritten by Execute or never returned, because any exception
            // propagates.
            int result = -1;
            try
            {
                result = dataAccess.Execute("sp_ApplyTrainingsToSeminar", parameters);
                // Any nonzero status throws, so this method only ever returns 0. The initial -1 is
                // never returned, because an exception from Execute propagates as well.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_ApplyTrainingsToSeminar", result);
                }
            }
            finally
            {
                dataAccess.CloseConnection();
            }
            return result;
        }
        #endregion

        #region Module-related Functions

        /// <summary>
        /// Returns event data for certain pdf-action placeholders
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static DataRow GetTrainingDataFromAction(Guid identifier)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@identifier", identifier));

            DbAccess dataAccess = new DbAccess();

            DataSet dataset = null;
            try
            {
                var result = dataAccess.GetDataSetRows(out dataset, "sp_GetTrainingDataFromAction", parameters);
                // This overload reports the procedure status separately, and any nonzero status is
                // raised as an exception.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetTrainingDataFromAction", result);
                }

                // Only the first row is returned. An empty result gives null rather than an
                // exception.
                if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows.Count > 0)
                {
                    return dataset.Tables[0].Rows[0];
                }
            }
            finally
            {
                dataset?.Dispose();
                dataAccess.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Returns event data for context of specific training action.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public static Result<TrainingActionContextData> GetTrainingDataForActionContext(Guid itemId)
        {
            var storedProcedureName = "sp_GetTrainingDataForActionContext";

            using var connection = Database.CreateConnection();
            connection.Open();
            // Open runs before this try, so a failure to connect propagates instead of becoming a
            // failed Result. Only SqlException is turned into a failed Result; any other exception
            // propagates to the caller.
            try
            {
                var actionContextData = connection.QueryFirstOrDefault<TrainingActionContextData>(
                    storedProcedureName,
                    new { event_id = itemId },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);

                // No row means no event data for this id. This is reported as a failed Result, not
                // an exception.
                if (actionContextData == null)
                {
                    return Result.Fail<TrainingActionContextData>($"No data returned by '{storedProcedureName}'");
                }

                // Only a present cancellation date is adjusted; a null value stays null.
                if (actionContextData.LatestCancellation.HasValue)
                {
                    actionContextData.LatestCancellation = CommonHelper.GetDateTimeBeforeNextDayMidnight(actionContextData.LatestCancellation.Value);
                }

                return Result.Ok(actionContextData);
            }
            catch (SqlException ex)
            {
                var errMessage = $"SQL Exception occurred when executing '{storedProcedureName}'";
                log.Error(errMessage, ex);
                return Result.Fail<TrainingActionContextData>(errMessage);
            }
        }
        #endregion

        #region Trainings Locations

        /// <summary>
        /// Returns the locations / meeting points
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="type">1= MeetingPoint, 2=OtherLocation</param>
        /// <returns></returns>
        public static DataTable Locations(Guid mandator_id, int type)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@mandator_id", mandator_id));
            parameters.Add(new SqlParameter("@type", type));

            DbAccess dataAccess = new DbAccess();
            DataSet dataset = null;

            try
            {

                int result = dataAccess.GetDataSetRows(out dataset, "sp_GetLocations", parameters);
                // A nonzero status throws, so a null return below means success with no table.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetLocations", result);
                }

                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }
            finally
            {
                dataset?.Dispose();
                dataAccess.CloseConnection();
            }

            return null;
        }


        /// <summary>
        /// Returns the data for the specified meeting point 
        /// </summary>
        /// <param name="location_id"></param>
        /// <returns></returns>
        public static DataRow SelectLocation(Guid location_id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@location_id", location_id));

            DbAccess dataAccess = new DbAccess();
            DataSet dataset = null;

            try
            {
                int result = dataAccess.GetDataSetRows(out dataset, "sp_GetLocation", parameters);
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_GetLocation", result);
                }

                // Null means the location was not found; a nonzero status throws instead.
                if (dataset != null && dataset.Tables.Count > 0 && dataset.Tables[0].Rows != null && dataset.Tables[0].Rows.Count > 0)
                {
                    return dataset.Tables[0].Rows[0];
                }
            }
            finally
            {
                dataset?.Dispose();
                dataAccess.CloseConnection();
            }

            return null;
        }
        #endregion

        #region Notification

        /// <summary>
        /// Returns the data for emailing to User X Training Start notifications
        /// </summary>
        /// <param name="trainingId"></param>
        /// <param name="mandatorId"></param>
        /// <param name="baseTemplateCodekey"></param>
        /// <param name="hybridParticipationOnlineCodekey"></param>
        /// <param name="hybridParticipationPresenceCodekey"></param>
        /// <returns></returns>
        public static DataTable GetUsersForTrainingStartNotifications(Guid trainingId, Guid mandatorId, string baseTemplateCodekey, string hybridParticipationOnlineCodekey, string hybridParticipationPresenceCodekey)
        {
            var dba = new DbAccess();
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@trainingId", trainingId),
                new SqlParameter("@mandatorId", mandatorId),
                new SqlParameter("@baseTemplateCodekey", baseTemplateCodekey),
                new SqlParameter("@hybridParticipationOnlineCodekey", hybridParticipationOnlineCodekey),
                new SqlParameter("@hybridParticipationPresenceCodekey", hybridParticipationPresenceCodekey)
            };
            DataSet dataset = null;

            try
            {
                dataset = dba.GetDataSetRows("sp_GetUsersForTrainingStartNotification", parameters);
                if (dataset != null && dataset.Tables.Count > 0)
                {
                    return dataset.Tables[0];
                }
            }
            finally
            {
                dataset?.Dispose();
                dba.CloseConnection();
            }

            // Unlike the other getters, this one returns an empty table instead of null, so
            // callers can iterate without a null check.
            return new DataTable();
        }
        #endregion


        #region CreateShortInfo

        /// <summary>
        /// Creates a new instance of a seminar title.
        /// </summary>
        /// <param name="mandatorId">GUID of the current user's or seminar's owner company</param>
        /// <param name="workflow">Workflow type of the seminar.</param>
        /// <param name="item">Item-like data with common information</param>
        /// <param name="contents">Description of the contents of the educational event</param>
        /// <param name="target">Target</param>
        /// <param name="approach">Approach</param>
        /// <param name="participants">To pre-selected</param>
        /// <param name="participantCount">Number of participants</param>
        /// <param name="duration">Duration</param>
        /// <param name="trainers">Trainers</param>
        /// <param name="feedbackId">Event feedback template ID</param>
        /// <param name="department">Department</param>
        /// <param name="typeId">Event type ID</param>
        /// <param name="calendarColor">Calendar color</param>
        /// <param name="showInCurriculum">Show in curriculum</param>
        /// <param name="isArchived">Is archived</param>
        /// <param name="currentUserId">Current user ID</param>
        /// <param name="objective">Objective</param>
        /// <param name="notificationMailAddresses">E-Mail addresses that should be notified upon (de)registration</param>
        /// <param name="invitationMailTemplateId">Invitation E-Mail template</param>
        /// <param name="maxEventDurationDays">Maximum Trainings duration in days</param>
        /// <param name="protocolTypeId">Protocol type ID</param>
        /// <param name="contactInfo">Contact data</param>
        /// <param name="onlyQualifiedTrainersAllowed">Only qualified trainers allowed</param>
        /// <param name="isWaitingListAutomaticallyAdvanced">Is waiting list maintenance enabled</param>
        /// <param name="endFeedbackReminderMonths">New end feedback reminder period in months</param>
        /// <param name="allowReservation">reserve if no registerable seats available</param>
        /// <param name="eventFeedbackId">Evaluation questionnaire template for new event</param>
        /// <param name="eventFeedbackStartWeeks">New eventFeedbackStart in weeks after training end</param>
        /// /// <param name="eventFeedbackRepeatWeeks">New min.weeks between two evaluations</param>
        /// /// <param name="eventFeedbackEndMonths">New eventFeedbackEnd in months after training end</param>
        /// <returns>Identifier of the new seminar title</returns>
        public static Guid CreateTitle(Guid mandatorId, WorkflowType workflow, Item item, string contents, string target, string approach, string participants, string participantCount, string duration, string trainers, Guid? feedbackId, string department, EventType? typeId, int? calendarColor, bool showInCurriculum, bool? isArchived, int? currentUserId, string objective, string notificationMailAddresses = null, Guid? invitationMailTemplateId = null, int? maxEventDurationDays = null, Guid? protocolTypeId = null, BOContacts.Contact contactInfo = null, bool onlyQualifiedTrainersAllowed = false, bool isWaitingListAutomaticallyAdvanced = false, int? endFeedbackReminderMonths = null, bool allowReservation=false, Guid? eventFeedbackId = null, int? eventFeedbackStartWeeks = null, int? eventFeedbackRepeatWeeks = null, int? eventFeedbackEndMonths = null, int? durationMinutes = null)
        {
            Guid _invitationMailTemplateId;
            // Both null and Guid.Empty fall back to the mandator's invitation template. This
            // lookup runs before anything is inserted, so a failure here creates no title.
            if (invitationMailTemplateId == null || invitationMailTemplateId == Guid.Empty)
            {
                DataRow drMailTemplate = BOMailTemplates.GetTemplate(mandatorId, "AdminTool.Inhalt.Trainings.UserList.INVITE");
                _invitationMailTemplateId = drMailTemplate[BOMailTemplates.Columns.Id].GetGuid();
            }
            else
            {
                _invitationMailTemplateId = invitationMailTemplateId.Value;
            }
           
            List<SqlParameter> parameters = new List<SqlParameter>{
                    new SqlParameter("@mandatorId", mandatorId),
                    new SqlParameter("@workflow", (int)workflow),
                    new SqlParameter("@contents", contents),
                    new SqlParameter("@target", target),
                    new SqlParameter("@approach", approach),
                    new SqlParameter("@participants", participants),
                    new SqlParameter("@participantCount", participantCount),
                    new SqlParameter("@duration", duration),
                    new SqlParameter("@durationMinutes", durationMinutes),
                    new SqlParameter("@trainers", trainers),
                    new SqlParameter("@testId", feedbackId),
                    new SqlParameter("@department", department),
                    new SqlParameter("@showInCurriculum", Convert.ToInt32(showInCurriculum?1:0)),
                    new SqlParameter("@invitationMailTemplate_id", SqlDbType.UniqueIdentifier){ Value = _invitationMailTemplateId },
                    new SqlParameter("@onlyQualifiedTrainersAllowed", SqlDbType.Int){ Value = onlyQualifiedTrainersAllowed?1:0 },
                    new SqlParameter("@maxEventDurationDays", SqlDbType.Int){ Value = maxEventDurationDays },
                    new SqlParameter("@protocolType_id", SqlDbType.UniqueIdentifier){ Value = protocolTypeId },
                    (notificationMailAddresses != null ? new SqlParameter("@notificationMailAddresses", notificationMailAddresses) : new SqlParameter("@notificationMailAddresses", SqlDbType.NVarChar)),
                    new SqlParameter("@isWaitingListAutomaticallyAdvanced", SqlDbType.Bit){ Value = isWaitingListAutomaticallyAdvanced },
                    new SqlParameter("@allowReservation", SqlDbType.Bit){ Value = allowReservation },
                    new SqlParameter("@eventFeedback_id", eventFeedbackId),
                    new SqlParameter("@eventFeedbackStartWeeks", SqlDbType.Int){ Value = eventFeedbackStartWeeks},
                    new SqlParameter("@eventFeedbackRepeatWeeks", SqlDbType.Int){ Value = eventFeedbackRepeatWeeks},
                    new SqlParameter("@eventFeedbackEndMonths", SqlDbType.Int){ Value = eventFeedbackEndMonths}
                };

            // The optional values below are added only when present, so the procedure's defaults
            // apply otherwise.
            if (typeId.HasValue)
            {
                parameters.Add(new SqlParameter("@trainingTypeId", (int)typeId.Value));
            }
            if (calendarColor.HasValue)
            {
                parameters.Add(new SqlParameter("@calendarColor", calendarColor.Value));
            }
            if (currentUserId.HasValue)
            {
                parameters.Add(new SqlParameter("@current_user_id", currentUserId));
            }
            if (isArchived.HasValue)
            {
                parameters.Add(new SqlParameter("@isArchived", isArchived.Value));
            }
            if (endFeedbackReminderMonths.HasValue)
            {
                // The cast to byte keeps only the low 8 bits in an unchecked context: 13 stays 13,
                // but 256 becomes 0 and 300 becomes 44.
                parameters.Add(new SqlParameter("@endFeedbackReminderMonths", (byte)endFeedbackReminderMonths.Value));
            }
            parameters.Add(new SqlParameter("@objective", objective));

            using (DbAccess dataAccess = new DbAccess())
            {
                object result = dataAccess.ExecuteScalar("sp_CreateTrainingTitle", parameters);

                // Null or DBNull means the procedure returned no new id. The method throws before
                // the item is saved or anything is logged.
                if (result == null || DBNull.Value.Equals(result))
                {
                    throw new Exception("Problems creating a new seminar title");
                }
                
                // The scalar must be a Guid, otherwise this cast throws.
                var dbTrainingTitleId = (Guid)result;

                // The item is saved only after the title row exists, because it reuses the
                // returned title id.
                BOItems.SaveItem(currentUserId, mandatorId, dbTrainingTitleId, item);
                
                AppUser.LogAction(mandatorId.GetGuid(), currentUserId.GetInt(0), EnumAction.ActNewTrainingTitle, $"Training title '{item.Title}' created.", 0, dbTrainingTitleId);

                return dbTrainingTitleId;
            }
        }
        #endregion


        #region ChangeTitle
        /// <summary>
        /// Updates an existent seminar title.
        /// </summary>
        /// <param name="item">Item-type data object</param>
        /// <param name="contents">Description of the contents of the educational event</param>
        /// <param name="target">Target</param>
        /// <param name="approach">Approach</param>
        /// <param name="participants">To pre-select</param>
        /// <param name="participantCount">Number of participants</param>
        /// <param name="duration">Duration</param>
        /// <param name="trainers">Trainers</param>
        /// <param name="feedbackId">Event feedback template ID</param>
        /// <param name="department">Department</param>
        /// <param name="typeId">Event type ID</param>
        /// <param name="neededSeatsClosed">Seats at other organizational units closed</param>
        /// <param name="calendarColor">Calendar color</param>
        /// <param name="showInCurriculum">Show in curriculum</param>
        /// <param name="isArchived">Is archived</param>
        /// <param name="objective">Objective</param>
        /// <param name="notificationMailAddresses">E-Mail addresses that should be notified upon (de)registration</param>
        /// <param name="contactInfo">Contact data</param>
        /// <param name="onlyQualifiedTrainersAllowed">Only qualified trainers allowed</param>
        /// <param name="isWaitingListAutomaticallyAdvanced">Is waiting list maintenance enabled</param>
        public static void ChangeTitle(Item item, string contents, string target, string approach,
            string participants, string participantCount, string duration, string trainers, Guid? feedbackId,
            string department, EventType? typeId, bool? neededSeatsClosed, int? calendarColor,
            bool showInCurriculum, bool? isArchived, AppUser appUser, int? versionToUpdate,
            Guid invitationMailTemplateId, int? maxEventDurationDays, Guid? protocolTypeId, string objective,
            string notificationMailAddresses, List<BOContacts.Contact> contactInfo = null, bool onlyQualifiedTrainersAllowed = false, bool isWaitingListAutomaticallyAdvanced = false, int? endFeedbackReminderMonths = null, bool allowReservation=false, Guid? eventFeedbackId = null, int? eventFeedbackStartWeeks = null, int? eventFeedbackRepeatWeeks = null, int? eventFeedbackEndMonths = null, int? durationMinutes = null)
        {
            // appUser must not be null; both the user id and the mandator are taken from it.
            int? currentUserId = appUser.UserId;
            Guid mandatorId = appUser.MandantId;

            // Update item
            BOItems.SaveItem(currentUserId, mandatorId,
                (item.Id != Guid.Empty ? item.Id : (Guid?)null), item, versionToUpdate);

            // The item has already been saved with versionToUpdate at this point. The title fields
            // are written by a separate call afterwards.
            List<SqlParameter> parameters = new List<SqlParameter>{
                    new SqlParameter("@id", item.Id),
                    new SqlParameter("@contents", contents),
                    new SqlParameter("@target", target),
                    new SqlParameter("@approach", approach),
                    new SqlParameter("@participants", participants),
                    new SqlParameter("@participantCount", participantCount),
                    new SqlParameter("@duration", duration),
                    new SqlParameter("@durationMinutes", SqlDbType.Int){Value = durationMinutes},
                    new SqlParameter("@trainers", trainers),
                    new SqlParameter("@testId", feedbackId),
                    new SqlParameter("@department", department),
                    new SqlParameter("@showInCurriculum", Convert.ToInt32(showInCurriculum?1:0)),
                    new SqlParameter("@current_user_id", appUser.UserId),
                    new SqlParameter("@invitationMailTemplate_id", SqlDbType.UniqueIdentifier){ Value = invitationMailTemplateId},
                    new SqlParameter("@onlyQualifiedTrainersAllowed", SqlDbType.Int){ Value = onlyQualifiedTrainersAllowed?1:0 },
                    new SqlParameter("@maxEventDurationDays", SqlDbType.Int){ Value = maxEventDurationDays },
                    new SqlParameter("@protocolType_id", SqlDbType.UniqueIdentifier){ Value = protocolTypeId },
                    (notificationMailAddresses != null ? new SqlParameter("@notificationMailAddresses", notificationMailAddresses) : new SqlParameter("@notificationMailAddresses", SqlDbType.NVarChar)),
                    new SqlParameter("@isWaitingListAutomaticallyAdvanced", SqlDbType.Bit){ Value = isWaitingListAutomaticallyAdvanced },
                    new SqlParameter("@allowReservation", SqlDbType.Bit){ Value = allowReservation },
                    new SqlParameter("@eventFeedback_id", eventFeedbackId),
                    new SqlParameter("@eventFeedbackStartWeeks", SqlDbType.Int){ Value = eventFeedbackStartWeeks},
                    new SqlParameter("@eventFeedbackRepeatWeeks", SqlDbType.Int){ Value = eventFeedbackRepeatWeeks},
                    new SqlParameter("@eventFeedbackEndMonths", SqlDbType.Int){ Value = eventFeedbackEndMonths}
                };

            if (typeId.HasValue)
            {
                parameters.Add(new SqlParameter("@trainingTypeId", (int)typeId.Value));
            }
            // @neededSeatsClosed is sent only when a value is given, so null leaves the stored
            // setting to the procedure.
            if (neededSeatsClosed.HasValue)
            {
                parameters.Add(new SqlParameter("@neededSeatsClosed", Convert.ToInt32(neededSeatsClosed.Value?1:0)));
            }
            if (calendarColor.HasValue)
            {
                parameters.Add(new SqlParameter("@calendarColor", calendarColor.Value));
            }
            if (isArchived.HasValue)
            {
                parameters.Add(new SqlParameter("@isArchived", isArchived.Value));
            }
            if (endFeedbackReminderMonths.HasValue)
            {
                // Same byte cast as in CreateTitle: values outside 0 to 255 wrap, for example 256
                // becomes 0.
                parameters.Add(new SqlParameter("@endFeedbackReminderMonths", (byte)endFeedbackReminderMonths.Value));
            }
            parameters.Add(new SqlParameter("@objective", objective));

            using (DbAccess dataAccess = new DbAccess())
            {
                int result = dataAccess.Execute("sp_ChangeTrainingTitle", parameters);
                // A nonzero status throws before the action is logged. The log entry is written
                // only after a successful update.
                if (result != 0)
                {
                    throw new Exceptions.DatabaseException("sp_ChangeTrainingTitle", result);
                }

                AppUser.LogAction(appUser.MandantId, appUser.UserId, EnumAction.ActEditTrainingTitle, $"Training title '{item.Title}' changed.", 0, item.Id);
            }
        }
        #endregion

        #region DuplicateTrainingEvent
        
        /// <summary>
        /// Duplicates the specified training event.
        /// </summary>
        /// <param name="item_id">Id of the source item</param>
        /// <param name="currentUser">Currently logged on user</param>
        /// <param name="defaultGlobalRight">Default right for all org units</param>
        /// <param name="defaultOrgUnitsRight">Default right for organization units with no right assigned</param>
        /// <param name="index">Generate wizard title with index</param>
        /// <returns>
        /// Returns null, if the copying failed, otherwise the new event id
        /// </returns>
        public static Guid? DuplicateTrainingEvent(string item_id, AppUser currentUser, Right defaultGlobalRight, Right defaultOrgUnitsRight, int? index = null)
        {

            string newTitle = null;

            // Every failure below is logged and turned into null, including an item_id that is not
            // a valid Guid. Callers therefore cannot tell the causes apart.
            try
            {
                DataRow drTitle = BOTraining.Select(currentUser.MandantId, new Guid(item_id));
                // With an index, the placeholder {1} in the resource string is replaced, so index
                // 3 puts "3" where {1} stood. Without an index, the new title is the source title,
                // an underscore and the localized copy suffix.
                newTitle = index.HasValue ? currentUser.ResourceString("AdminTool.Inhalt.Trainings.CreateSerie.NewTitle").Replace("{1}", index.ToString()) : $"{drTitle["title"].ToString()}_" + currentUser.ResourceString("AdminTool.AdminLocation.Copy");
                // The learner title is copied unchanged from the source when present. Only a
                // missing one falls back to the generated title.
                string newTitleForLearners = drTitle.IsNull("titleForLearners") ? newTitle : drTitle["titleForLearners"].ToString();
                DateTime? startDate = drTitle["startDate"].GetDate();
                var drTitleTitle = BOTraining.SelectTitle(drTitle["trainingTitle_id"].GetGuid(), null);
                // The tag template uses the source event's start date and its title's tag. A null
                // tag is passed as an empty string.
                string newTag = GetTagTemplateForTrainings(currentUser, startDate, drTitleTitle.IsNull("tag") ? string.Empty : drTitleTitle["tag"].ToString());

                List<SqlParameter> parameters = new List<SqlParameter>
            {
                new SqlParameter("@training_id", new Guid(item_id)),
                new SqlParameter("@current_user_id", SqlDbType.Int){ Value = currentUser.UserId},
                new SqlParameter("@template4Title", newTitle),
                new SqlParameter("@template4TitleForLearners", newTitleForLearners),
                new SqlParameter("@template4tag", newTag),
                new SqlParameter("@defaultGlobalRight", defaultGlobalRight),
                new SqlParameter("@defaultOrgUnitsRight", defaultOrgUnitsRight)
            };
                // This parameter is sent with no value and read back after execution, so it must
                // stay InputOutput.
                SqlParameter paramNewTraining = new SqlParameter("@dest_training_id", SqlDbType.UniqueIdentifier);

                paramNewTraining.Direction = ParameterDirection.InputOutput;

                parameters.Add(paramNewTraining);
                using (DbAccess dataAccess = new DbAccess())
                {
                    // The status returned by Execute is not checked. The result depends only on
                    // the output parameter read below.
                    dataAccess.Execute("sp_CopyTrainingEvent", parameters);
                }

                return WELRODOR.Utils.CommonHelper.GetGuidNullable(paramNewTraining.Value);
            } 
            catch (Exception e)
            {
                // Concatenating the exception logs its full ToString, including the stack trace.
                log.Error("Error DuplicateTrainingEvent: " + e);
                return null;
            }


        }

        #endregion
    }
}
