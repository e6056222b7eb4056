using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Stats;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// A stored procedure command of the statistics: sets the parameters from the value objects,
    /// executes the command on its connection and reads the output parameters.
    /// </summary>
    [ComVisible(true)]
    public class VCommand
    {
        private readonly SqlCommand _command;

        public VCommand(SqlCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            _command = command;
        }

        public SqlParameterCollection Parameters
        {
            get { return _command.Parameters; }
        }

        public void SetMandator(VOMandator mandator)
        {
            SetValue("@mandator_id", mandator != null ? (object)mandator.ID : null);
        }

        /// <summary>null: no restriction to a target group</summary>
        public void SetTargetGroup(VOTargetGroup targetGroup)
        {
            SetValue("@targetGroup_id", targetGroup != null ? (object)targetGroup.ID : null);
        }

        public void SetUser(VOUser user)
        {
            SetValue("@user_id", user != null ? (object)user.ID : null);
        }

        /// <summary>null: all seminars</summary>
        public void SetSeminar(VOSeminar seminar)
        {
            SetValue("@module_id", seminar != null ? (object)seminar.ID : null);
        }

        /// <summary>null: all themes</summary>
        public void SetTheme(VOTheme theme)
        {
            SetValue("@theme_id", theme != null ? (object)theme.ID : null);
        }

        public void SetTimestamp(DateTime time)
        {
            SetValue("@time", time);
        }

        public void SetTimespan(DateTime timespanStart, DateTime timespanEnd)
        {
            SetValue("@timespanStart", timespanStart);
            SetValue("@timespanEnd", timespanEnd);
        }

        /// <summary>
        /// true: a user counts for a target group only for the time he was a member of it.
        /// </summary>
        public void SetTimespanAwareTargetGroups(bool timespanAwareTargetGroups)
        {
            SetValue("@timespanAwareTargetGroups", timespanAwareTargetGroups ? 1 : 0);
        }

        public int ExecuteNonQuery()
        {
            return Execute(() => _command.ExecuteNonQuery());
        }

        /// <summary>
        /// Executes the command and returns its output parameter @count (0 if it is NULL).
        /// </summary>
        public int ExecuteCount()
        {
            ExecuteNonQuery();
            return GetInt("@count", 0);
        }

        public DataTable ExecuteDataTable()
        {
            return Execute(() =>
            {
                var table = new DataTable();
                using (var adapter = new SqlDataAdapter(_command))
                {
                    adapter.Fill(table);
                }
                return table;
            });
        }

        /// <summary>
        /// Value of an output parameter; <paramref name="defaultValue"/> if it is NULL.
        /// </summary>
        public DateTime GetDateTime(string parameterName, DateTime defaultValue)
        {
            object value = _command.Parameters[parameterName].Value;
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Value of an output parameter; <paramref name="defaultValue"/> if it is NULL.
        /// </summary>
        public int GetInt(string parameterName, int defaultValue)
        {
            object value = _command.Parameters[parameterName].Value;
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToInt32(value);
        }

        private void SetValue(string parameterName, object value)
        {
            _command.Parameters[parameterName].Value = value ?? DBNull.Value;
        }

        private T Execute<T>(Func<T> action)
        {
            SqlConnection connection = _command.Connection;
            bool open = connection.State == ConnectionState.Open;
            if (!open)
            {
                connection.ConnectionString = Veldabex.DataAccess.Database.SqlConnString;
                connection.Open();
            }
            try
            {
                _command.CommandTimeout = Veldabex.DataAccess.Database.CommandTimeout;
                return action();
            }
            finally
            {
                if (!open)
                    connection.Close();
            }
        }
    }
}
