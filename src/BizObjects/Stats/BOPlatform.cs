/*
 * Answers platform statistics queries for one mandator: counts of users, logged-on users, mapped
 * or unassigned users and invocations, per-user session figures, and a table of target groups with
 * users. Each public method takes one of the SqlCommand fields built in InitializeComponent and
 * wraps it through ConfigureMandator, which sets the mandator id. The method then fills the
 * remaining parameters and executes the command, reading an output count, output values or a
 * result table. All commands share the one SqlConnection field. Only the two-argument constructor
 * sets the mandator that ConfigureMandator requires.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Stats
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BOPlatform:Component
    {

        #region Properties

        /// <summary>
        /// Set only by the two-argument constructor; while it is null, every statistics method
        /// fails in ConfigureMandator.
        /// </summary>
        private VOMandator mandator;
		public VOMandator Mandator
        {
            get { return mandator; }
		}

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the parameterless constructor first, so the commands exist and the connection
        /// string is set before the mandator and flag are stored.
        /// </summary>
        public BOPlatform(VOMandator mandator, bool timespanAwareTargetGroups)
            : this()
        {
            this.mandator = mandator;
            this.timespanAwareTargetGroups = timespanAwareTargetGroups;
        }

        private bool timespanAwareTargetGroups = true;

        #endregion

		#region Methods

       public BOPlatform()
        {
            // InitializeComponent must run first, because it creates the connection whose string
            // is then replaced with Database.SqlConnString.
            InitializeComponent();
            // work around
            connection.ConnectionString = Veldabex.DataAccess.Database.SqlConnString;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one keeps the connection string set in
        /// InitializeComponent and leaves the mandator null.
        /// </summary>
        public BOPlatform(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        public int GetUsersCount(VOTargetGroup targetGroup, DateTime timestamp, bool doReturnUsersNeverLoggedOn)
        {
          
            VCommand command = ConfigureMandator(cmdGetUsersCount);
            command.SetTargetGroup(targetGroup);
            command.SetTimestamp(timestamp);
            command.SetTimespanAwareTargetGroups(timespanAwareTargetGroups);
            // The procedure parameter is declared as Int, so the flag is sent as 1 or 0.
            command.Parameters["@doReturnUsersNeverLoggedOn"].Value = doReturnUsersNeverLoggedOn
                ? 1 : 0;
            return command.ExecuteCount();
        }

        public int GetMappedUsersCount(DateTime time)
        {
          
            VCommand command = ConfigureMandator(cmdGetMappedUsersCount);
            command.SetTimestamp(time);
            return command.ExecuteCount();
        }

        public int GetUsersNotAssignedToEduOffersCount(DateTime time)
        {
          
            VCommand command = ConfigureMandator(cmdGetUsersNotAssignedCount);
            command.SetTimestamp(time);
            return command.ExecuteCount();
        }

        public int GetLoggedOnUsersCount(DateTime time)
        {
          
            VCommand command = ConfigureMandator(cmdGetLoggedOnUsersCount);
            command.SetTimestamp(time);
            return command.ExecuteCount();
        }

        public int GetInvocationsCount(VOTargetGroup targetGroup, DateTime timespanStart, DateTime timespanEnd)
        {
          
            VCommand command = ConfigureMandator(cmdGetInvocationCount);
            command.SetTargetGroup(targetGroup);
            command.SetTimespan(timespanStart, timespanEnd);
            command.SetTimespanAwareTargetGroups(timespanAwareTargetGroups);
            return command.ExecuteCount();
        }

        public void GetUserStats(VOUser user, out DateTime created, out DateTime firstLogin, out DateTime lastLogin,
            out int lastSessionDurationMin, out int overallSessionDurationMin, out int sessionCount,
            out int avgSessionDuration)
        {
            VCommand command = ConfigureMandator(cmdGetUserStats);

            command.SetUser(user);
            // The procedure returns its figures through output parameters, which are read after
            // execution.
            command.ExecuteNonQuery();
            created = command.GetDateTime("@created", DateTime.MinValue);
            firstLogin = command.GetDateTime("@firstLogin", DateTime.MinValue);
            lastLogin = command.GetDateTime("@lastLogin", DateTime.MinValue);
            // Seconds become whole minutes by integer division, so 150 becomes 2; the -60 fallback
            // becomes -1 minute.
            lastSessionDurationMin = command.GetInt("@lastSessionDurationSec", -60) / 60;
            overallSessionDurationMin = command.GetInt("@overallSessionDurationSec", -60) / 60;
            sessionCount = command.GetInt("@sessionCount", 0);
            // Averages the already truncated minute total, so 90 minutes over 4 sessions gives 22;
            // -1 marks a user with no sessions and also avoids dividing by zero.
            avgSessionDuration = sessionCount == 0 ? -1 : overallSessionDurationMin / sessionCount;
        }

        public DataTable GetTargetGroupsWithUsers(VOTargetGroup targetGroup)
        {
            VCommand command = ConfigureMandator(cmdGetTargetGroupsWithUsers);
            command.SetTargetGroup(targetGroup);
            // This command declares no @count output, so the result comes back as a table rather
            // than a number.
            return command.ExecuteDataTable();
        }

		#region Internal & Protected

		/// <summary>
		/// Every public query passes through here; the check rejects a missing mandator before any
		/// command runs, and the returned VCommand carries the mandator id.
		/// </summary>
		internal VCommand ConfigureMandator(SqlCommand cmd)
		{
            if (mandator == null) throw new Exception("Illegal State: mandator == null");
			VCommand command = new VCommand(cmd);
			command.SetMandator(mandator);
			return command;
        }

        protected VOUser GetUserByName(string username)
        {
            // Runs a plain text query on the shared connection without ConfigureMandator, so the
            // lookup is by user name alone and needs no mandator.
            VDataProvider dataProvider = new VDataProvider(connection);
            cmdSelectUserIDByName.Parameters["@username"].Value = username;
            VDataReader dataReader = dataProvider.ExecuteReader(cmdSelectUserIDByName);
            dataReader.Read();
            // -1 is the fallback id handed to VOUser when the column yields no value.
            int userCn = dataReader.GetInt32("intUserCn", -1);
            dataReader.Close();
            dataProvider.Dispose();
            return new VOUser(userCn);
        }

		#endregion

		#region Protected & Private

        static private readonly log4net.ILog log = 
            log4net.LogManager.GetLogger(typeof(BOPlatform));

        private System.Data.SqlClient.SqlConnection connection;
        private System.Data.SqlClient.SqlCommand cmdSelectUserIDByName;
        private System.Data.SqlClient.SqlCommand cmdGetLoggedOnUsersCount;
        private System.Data.SqlClient.SqlCommand cmdGetMappedUsersCount;
        private System.Data.SqlClient.SqlCommand cmdGetUserStats;
        private System.Data.SqlClient.SqlCommand cmdGetInvocationCount;
        private System.Data.SqlClient.SqlCommand cmdGetUsersNotAssignedCount;
        private System.Data.SqlClient.SqlCommand cmdGetUsersCount;
        private System.Data.SqlClient.SqlCommand cmdGetTargetGroupsWithUsers;
        private System.ComponentModel.Container components = null;

        private void InitializeComponent()
        {
            this.connection = new System.Data.SqlClient.SqlConnection();
            this.cmdSelectUserIDByName = new System.Data.SqlClient.SqlCommand();
            this.cmdGetLoggedOnUsersCount = new System.Data.SqlClient.SqlCommand();
            this.cmdGetMappedUsersCount = new System.Data.SqlClient.SqlCommand();
            this.cmdGetUserStats = new System.Data.SqlClient.SqlCommand();
            this.cmdGetInvocationCount = new System.Data.SqlClient.SqlCommand();
            this.cmdGetUsersNotAssignedCount = new System.Data.SqlClient.SqlCommand();
            this.cmdGetUsersCount = new System.Data.SqlClient.SqlCommand();
            this.cmdGetTargetGroupsWithUsers = new System.Data.SqlClient.SqlCommand();
            //
            // connection
            //
            this.connection.ConnectionString = "workstation id=\"dbserver.example\";packet size=4096;user id=sa;data source=\"dbserver.example\";" +
                "persist security info=False;initial catalog=Veldabex";
            this.connection.FireInfoMessageEventOnUserErrors = false;
            //
            // cmdSelectUserIDByName
            //
            this.cmdSelectUserIDByName.CommandText = "SELECT intUserCn FROM tblUserRef WHERE (descUserCn = @username)";
            this.cmdSelectUserIDByName.Connection = this.connection;
            this.cmdSelectUserIDByName.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																																	   new System.Data.SqlClient.SqlParameter("@username", System.Data.SqlDbType.VarChar, 50, "descUserCn")});
            //
            // cmdGetLoggedOnUsersCount
            //
            this.cmdGetLoggedOnUsersCount.CommandText = "dbo.[sp_StatsPlatformGetLoggedOnUsersCount]";
            this.cmdGetLoggedOnUsersCount.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetLoggedOnUsersCount.Connection = this.connection;
            this.cmdGetLoggedOnUsersCount.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																															new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																															new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																															new System.Data.SqlClient.SqlParameter("@time", System.Data.SqlDbType.DateTime, 8),
																															new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetMappedUsersCount
            //
            this.cmdGetMappedUsersCount.CommandText = "dbo.[sp_StatsPlatformGetMappedUsersCount]";
            this.cmdGetMappedUsersCount.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetMappedUsersCount.Connection = this.connection;
            this.cmdGetMappedUsersCount.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																														  new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																														  new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																														  new System.Data.SqlClient.SqlParameter("@time", System.Data.SqlDbType.DateTime, 8),
																														  new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetUserStats
            //
            this.cmdGetUserStats.CommandText = "dbo.[sp_StatsUserGetStats]";
            this.cmdGetUserStats.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetUserStats.Connection = this.connection;
            this.cmdGetUserStats.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																												   new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																												   new System.Data.SqlClient.SqlParameter("@user_id", System.Data.SqlDbType.Int, 4),
																												   new System.Data.SqlClient.SqlParameter("@created", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@firstLogin", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@lastLogin", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@lastSessionDurationSec", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@overallSessionDurationSec", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																												   new System.Data.SqlClient.SqlParameter("@sessionCount", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetInvocationCount
            //
            this.cmdGetInvocationCount.CommandText = "dbo.[sp_StatsPlatformGetInvocationCount]";
            this.cmdGetInvocationCount.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetInvocationCount.Connection = this.connection;
            this.cmdGetInvocationCount.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																														  new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																														  new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																														  new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4),
																														  new System.Data.SqlClient.SqlParameter("@timespanStart", System.Data.SqlDbType.DateTime, 8),
																														  new System.Data.SqlClient.SqlParameter("@timespanEnd", System.Data.SqlDbType.DateTime, 8),
																														  new System.Data.SqlClient.SqlParameter("@timespanAwareTargetGroups", System.Data.SqlDbType.Int, 4),
																														  new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetUsersNotAssignedCount
            //
            this.cmdGetUsersNotAssignedCount.CommandText = "dbo.[sp_StatsPlatformGetUsersNotAssignedCount]";
            this.cmdGetUsersNotAssignedCount.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetUsersNotAssignedCount.Connection = this.connection;
            this.cmdGetUsersNotAssignedCount.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																																  new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																																  new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																																  new System.Data.SqlClient.SqlParameter("@time", System.Data.SqlDbType.DateTime, 8),
																																  new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetUsersCount
            //
            this.cmdGetUsersCount.CommandText = "dbo.[sp_StatsPlatformGetUsersCount]";
            this.cmdGetUsersCount.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetUsersCount.Connection = this.connection;
            this.cmdGetUsersCount.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																													new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																													new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																													new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4),
																													new System.Data.SqlClient.SqlParameter("@time", System.Data.SqlDbType.DateTime, 8),
																													new System.Data.SqlClient.SqlParameter("@timespanAwareTargetGroups", System.Data.SqlDbType.Int, 4),
																													new System.Data.SqlClient.SqlParameter("@doReturnUsersNeverLoggedOn", System.Data.SqlDbType.Int, 4),
																													new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null)});
            //
            // cmdGetTargetGroupsWithUsers
            //
            this.cmdGetTargetGroupsWithUsers.CommandText = "dbo.[sp_StatsPlatformGetTargetGroupsWithUsers]";
            this.cmdGetTargetGroupsWithUsers.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdGetTargetGroupsWithUsers.Connection = this.connection;
            this.cmdGetTargetGroupsWithUsers.Parameters.AddRange(new System.Data.SqlClient.SqlParameter[] {
																															  new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null),
																															  new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16),
																															  new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4)});
        }
		#endregion
        #endregion
    }
}
