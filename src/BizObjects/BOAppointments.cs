using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Appointments of the calendar that are not trainings (general appointments, absences, room reservations):
    /// their data, the users and target groups they are assigned to.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOAppointments
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOAppointments));

        private static readonly BOAppointments _instance = new BOAppointments();

        /// <summary>
        /// Kind of an appointment (column appointmentType_id).
        /// </summary>
        public enum AppointmentType
        {
            Appointment = 1,
            Absence = 2,
            RoomReservation = 3
        }

        public static BOAppointments Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The appointment with the given id; null when there is none.
        /// </summary>
        public DataRow GetAppointment(Guid appointmentId)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@appointment_id", appointmentId) };
            DataTable table = GetTable("sp_GetAppointment", parms);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// The target groups the appointment is assigned to (targetGroup_id, title, titleForLearners).
        /// </summary>
        public DataTable SelectAppointmentsTargetGroups(Guid appointmentId)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@appointment_id", appointmentId) };
            return GetTable("sp_GetAppointmentsTargetGroups", parms);
        }

        /// <summary>
        /// Creates or changes the appointment <paramref name="appointmentId"/>.
        /// </summary>
        /// <param name="userId">the user the appointment belongs to</param>
        /// <param name="changedByUserId">the user who saves it</param>
        public void SaveAppointment(Guid appointmentId, AppointmentType appointmentType, Guid mandatorId, int userId, string title, string description,
            string location, string url, DateTime startDate, DateTime? endDate, int? bufferBefore, int? bufferAfter, BOTraining.EventType? eventType,
            string reason, string instructions, Color calendarColor, Guid? roomId, int changedByUserId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                new SqlParameter("@appointmentType_id", (int)appointmentType),
                new SqlParameter("@mandator_id", mandatorId),
                new SqlParameter("@intUserCn", userId),
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)title ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)description ?? DBNull.Value },
                new SqlParameter("@location", SqlDbType.NVarChar) { Value = (object)location ?? DBNull.Value },
                new SqlParameter("@url", SqlDbType.NVarChar) { Value = (object)url ?? DBNull.Value },
                new SqlParameter("@start_date", SqlDbType.DateTime) { Value = startDate },
                new SqlParameter("@end_date", SqlDbType.DateTime) { Value = (object)endDate ?? DBNull.Value },
                new SqlParameter("@bufferBefore", SqlDbType.Int) { Value = (object)bufferBefore ?? DBNull.Value },
                new SqlParameter("@bufferAfter", SqlDbType.Int) { Value = (object)bufferAfter ?? DBNull.Value },
                new SqlParameter("@eventType_id", SqlDbType.Int) { Value = eventType.HasValue ? (object)(int)eventType.Value : DBNull.Value },
                new SqlParameter("@reason", SqlDbType.NVarChar) { Value = (object)reason ?? DBNull.Value },
                new SqlParameter("@instructions", SqlDbType.NVarChar) { Value = (object)instructions ?? DBNull.Value },
                new SqlParameter("@calendarColor", SqlDbType.Int) { Value = calendarColor.IsEmpty ? DBNull.Value : (object)calendarColor.ToArgb() },
                new SqlParameter("@room_id", SqlDbType.UniqueIdentifier) { Value = (object)roomId ?? DBNull.Value },
                new SqlParameter("@user_id", changedByUserId)
            };
            DbProcedures.Execute("sp_SaveAppointment", parms);
        }

        /// <summary>
        /// The users the appointment is assigned to (user_id, fullName); <paramref name="userId"/>: only this user (null: all).
        /// </summary>
        public static DataTable GetAppointmentsUsers(Guid appointmentId, int? userId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                new SqlParameter("@user_id", SqlDbType.Int) { Value = (object)userId ?? DBNull.Value }
            };
            return GetTable("sp_GetAppointmentsUsers", parms);
        }

        /// <summary>
        /// Assigns the appointment to a user.
        /// </summary>
        public static void ApplyToUser(Guid appointmentId, int userId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                new SqlParameter("@user_id", userId)
            };
            DbProcedures.Execute("sp_ApplyAppointmentToUser", parms);
        }

        /// <summary>
        /// Takes the appointment from a user; <paramref name="userId"/> null: from all its users.
        /// </summary>
        public static void RemoveFromUser(Guid appointmentId, int? userId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                new SqlParameter("@user_id", SqlDbType.Int) { Value = (object)userId ?? DBNull.Value }
            };
            DbProcedures.Execute("sp_RemoveAppointmentFromUser", parms);
        }

        /// <summary>
        /// Assigns the appointment to the given target groups.
        /// </summary>
        public static void ApplyToTargetGroups(Guid appointmentId, List<int> targetGroupIds)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                DbUtil.Param("@targetGroup_ids", targetGroupIds ?? new List<int>())
            };
            DbProcedures.Execute("sp_ApplyAppointmentToTargetGroups", parms);
        }

        /// <summary>
        /// Takes the appointment from a target group; <paramref name="targetGroupId"/> null: from all its target groups.
        /// </summary>
        public static void RemoveFromTargetGroup(Guid appointmentId, int? targetGroupId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@appointment_id", appointmentId),
                new SqlParameter("@targetGroup_id", SqlDbType.Int) { Value = (object)targetGroupId ?? DBNull.Value }
            };
            DbProcedures.Execute("sp_RemoveAppointmentFromTargetGroup", parms);
        }

        private static DataTable GetTable(string sp, List<SqlParameter> parms)
        {
            using (var dbAccess = new DbAccess())
            {
                DataSet ds;
                int result = dbAccess.GetDataSetRows(out ds, sp, parms);
                if (result != (int)SP_RETURN_VALUE.OK)
                {
                    log.WarnFormat("{0} returned {1}", sp, result);
                }
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            }
        }
    }
}
