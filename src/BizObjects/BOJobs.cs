using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The jobs of the job scheduler: what a job runs and when it is repeated.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOJobs
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOJobs));

        /// <summary>
        /// What a job runs (column jobType).
        /// </summary>
        public enum JobType
        {
            /// <summary>The program <c>imageName</c>, with <c>parameters</c> as its command line.</summary>
            Executable = 0,
            /// <summary>The .NET type <c>typeName</c> of the assembly <c>imageName</c>, with <c>parameters</c>.</summary>
            Assembly = 1
        }

        /// <summary>
        /// When a job is repeated (column repeatType).
        /// </summary>
        public enum RepeatType
        {
            /// <summary>Runs once.</summary>
            None = 0,
            /// <summary>Every <c>repeatSeconds</c> seconds.</summary>
            Interval = 1,
            /// <summary>Every day at <c>repeatTime</c>.</summary>
            Daily = 2,
            /// <summary>Every month on <c>repeatDayOfMonth</c> at <c>repeatTime</c>.</summary>
            Monthly = 3
        }

        /// <summary>
        /// The job with the given id (name, description, enabled, jobType, imageName, typeName, parameters, repeatType,
        /// repeatSeconds, repeatTime, repeatDayOfMonth, warnTimeSpan, errorTimeSpan, created/modified data); null when there is none.
        /// </summary>
        public static DataRow Select(Guid id)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@id", id) };
            using (var dbAccess = new DbAccess())
            {
                DataSet ds;
                int result = dbAccess.GetDataSetRows(out ds, "sp_GetJob", parms);
                if (result != (int)SP_RETURN_VALUE.OK)
                {
                    log.WarnFormat("sp_GetJob returned {0} for job '{1}'", result, id);
                }
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return ds.Tables[0].Rows[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Creates a job; returns the return value of the stored procedure (0: done).
        /// </summary>
        public static int New(string name, string description, bool enabled, JobType jobType, string imageName, string typeName, string parameters,
            RepeatType repeatType, int? repeatSeconds, TimeSpan? repeatTime, int? repeatDayOfMonth, int userId, int? warningTimeSpan, int? errorTimeSpan)
        {
            var parms = JobParameters(name, description, enabled, jobType, imageName, typeName, parameters, repeatType, repeatSeconds, repeatTime,
                repeatDayOfMonth, userId, warningTimeSpan, errorTimeSpan);
            parms.Add(new SqlParameter("@id", Guid.NewGuid()));
            using (var dbAccess = new DbAccess())
            {
                return dbAccess.Execute("sp_NewJob", parms);
            }
        }

        /// <summary>
        /// Changes a job; returns the return value of the stored procedure (0: done).
        /// </summary>
        public static int Update(Guid id, string name, string description, bool enabled, JobType jobType, string imageName, string typeName, string parameters,
            RepeatType repeatType, int? repeatSeconds, TimeSpan? repeatTime, int? repeatDayOfMonth, int userId, int? warningTimeSpan, int? errorTimeSpan)
        {
            var parms = JobParameters(name, description, enabled, jobType, imageName, typeName, parameters, repeatType, repeatSeconds, repeatTime,
                repeatDayOfMonth, userId, warningTimeSpan, errorTimeSpan);
            parms.Add(new SqlParameter("@id", id));
            using (var dbAccess = new DbAccess())
            {
                return dbAccess.Execute("sp_UpdateJob", parms);
            }
        }

        private static List<SqlParameter> JobParameters(string name, string description, bool enabled, JobType jobType, string imageName, string typeName,
            string parameters, RepeatType repeatType, int? repeatSeconds, TimeSpan? repeatTime, int? repeatDayOfMonth, int userId, int? warningTimeSpan,
            int? errorTimeSpan)
        {
            return new List<SqlParameter>
            {
                new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)name ?? DBNull.Value },
                new SqlParameter("@description", SqlDbType.NVarChar) { Value = (object)description ?? DBNull.Value },
                new SqlParameter("@enabled", SqlDbType.SmallInt) { Value = enabled ? 1 : 0 },
                new SqlParameter("@jobType", SqlDbType.Int) { Value = (int)jobType },
                new SqlParameter("@imageName", SqlDbType.NVarChar) { Value = (object)imageName ?? DBNull.Value },
                new SqlParameter("@typeName", SqlDbType.NVarChar) { Value = (object)typeName ?? DBNull.Value },
                new SqlParameter("@parameters", SqlDbType.NVarChar) { Value = (object)parameters ?? DBNull.Value },
                new SqlParameter("@repeatType", SqlDbType.Int) { Value = (int)repeatType },
                new SqlParameter("@repeatSeconds", SqlDbType.Int) { Value = (object)repeatSeconds ?? DBNull.Value },
                new SqlParameter("@repeatTime", SqlDbType.Time) { Value = (object)repeatTime ?? DBNull.Value },
                new SqlParameter("@repeatDayOfMonth", SqlDbType.Int) { Value = (object)repeatDayOfMonth ?? DBNull.Value },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
                new SqlParameter("@warnTimeSpan", SqlDbType.Int) { Value = (object)warningTimeSpan ?? DBNull.Value },
                new SqlParameter("@errorTimeSpan", SqlDbType.Int) { Value = (object)errorTimeSpan ?? DBNull.Value }
            };
        }
    }
}
