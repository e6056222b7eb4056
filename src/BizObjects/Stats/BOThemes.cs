/*
 * Reads theme, seminar and per-user usage statistics from the database through stored procedures
 * that InitializeComponent prepares as SqlCommand fields on one shared connection. Each query
 * method wraps one of these commands in a VCommand, sets its filter parameters, executes it and
 * reads the output parameters back into return or out values. Every query except
 * FillThemeImportDates goes through ConfigureMandator, so the instance needs a non-null mandator
 * before those calls. Durations arrive from the procedures in seconds and are converted to whole
 * minutes here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using Veldabex.DataAccess;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects.Stats
{
	/// <summary>
	/// Summary description for BOThemes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class BOThemes : System.ComponentModel.Component
	{
		/// <summary>
		/// Scopes every mandator-aware query; only the two-argument constructor sets it, so
		/// instances built otherwise fail in ConfigureMandator.
		/// </summary>
		private VOMandator mandator;

		// stats command vars
		public static int TIMEOUT
		{
			// Read from configuration on every access rather than cached.
			get { return Veldabex.ConfigurationSections.VeldabexConfiguration.Technical.SessionTimeout.Integer; }
		}

		/// <summary>
		/// Shared by all five commands below; each command's Connection points at this one object.
		/// </summary>
		private System.Data.SqlClient.SqlConnection connection;
		private System.Data.SqlClient.SqlCommand cmdGetUserStats;
		private System.Data.SqlClient.SqlCommand cmdGetImportDates;
		private System.Data.SqlClient.SqlCommand cmdGetSeminarInvocationsCount;
		private System.Data.SqlClient.SqlCommand cmdGetThemeInvocationAvgTime;
		private System.Data.SqlClient.SqlCommand cmdGetThemeInvocationStats;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public VOMandator Mandator	{ get { return this.mandator; }}

		/// <summary>
		/// Chains to the parameterless constructor first, so the commands exist and the configured
		/// connection string is in place before the mandator and flag are stored.
		/// </summary>
		public BOThemes( VOMandator mandator, bool timespanAwareTargetGroups ) : this()
		{
			this.mandator = mandator;
			this.timespanAwareTargetGroups = timespanAwareTargetGroups;
		}

		// will be set in constructors
		private bool timespanAwareTargetGroups = true;

		public BOThemes()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();

			// Replaces the connection string assigned inside InitializeComponent, so the order of
			// these two lines matters.
			this.connection.ConnectionString = Veldabex.DataAccess.Database.SqlConnString;
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one keeps the connection string from
		/// InitializeComponent and leaves the mandator null.
		/// </summary>
		public BOThemes(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Used to determine, how many personalized seminar items were invoked.
		/// </summary>
		/// <param name="seminar">The seminar, that was invoked in a specific timespan. Should not be null, otherwise all seminars are counted.</param>
		/// <param name="targetGroup">The target group membership to be accounted for or null. Should be null if seminar should not be accounted for.</param>
		/// <param name="timespanStart">Based on mandator local time.</param>
		/// <param name="timespanEnd">Based on mandator local time.</param>
		public int GetSeminarInvocationsCount( VOSeminar seminar, VOTargetGroup targetGroup, System.DateTime timespanStart, System.DateTime timespanEnd )
		{
			// Throws if no mandator was given, before any parameter is set.
			VCommand cmd = ConfigureMandator ( this.cmdGetSeminarInvocationsCount );

			cmd.SetTargetGroup ( targetGroup );
			cmd.SetTimespan ( timespanStart, timespanEnd );
			cmd.SetSeminar ( seminar );
			// The flag set at construction is passed on every call, so it cannot vary per query on
			// one instance.
			cmd.SetTimespanAwareTargetGroups ( timespanAwareTargetGroups );

			return cmd.ExecuteCount ();
		}


		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BOThemes));

		/// <summary>
		/// Gets import dates for certain theme.
		/// </summary>
		/// <param name="theme">Valid theme object to update.</param>
		internal void FillThemeImportDates ( VOTheme theme )
		{
			// Built directly instead of through ConfigureMandator, so it works on an instance
			// without a mandator, as used when a theme loads its import dates.
			VCommand cmd = new VCommand ( this.cmdGetImportDates );
			cmd.SetTheme ( theme );
			cmd.ExecuteNonQuery();

			// DateTime.MinValue is passed as the fallback, so callers see MinValue when no import
			// date comes back.
			theme.FirstImportDate = cmd.GetDateTime ( "@firstImport", DateTime.MinValue );
			theme.LastImportDate = cmd.GetDateTime ( "@lastImport", DateTime.MinValue );
		}

		/// <summary>
		/// Counts theme sessions and participants of a certain theme in a given timespan.
		/// </summary>
		/// <param name="theme">The theme, that was invoked in a specific timespan. Should not be null, otherwise all themes are accounted for.</param>
		/// <param name="targetGroup">The comparator target group that has to be met.</param>
		/// <param name="timespanStart">Based on mandator local time.</param>
		/// <param name="timespanEnd">Based on mandator local time.</param>
		/// <param name="invocationsCount">Returns the count of theme sessions.</param>
		/// <param name="usersCount">Returns the count of theme participants.</param>
		/// <param name="durationAvg">Average duration in minutes.</param>
		/// <param name="durationAvgSum">Total duration in minutes.</param>
		public void GetInvocationsStats( VOTheme theme, VOTargetGroup targetGroup, DateTime timespanStart, DateTime timespanEnd, out int invocationsCount, out int usersCount, out int durationAvg, out int durationAvgSum )
		{
			// fetch stats
			VCommand cmd = ConfigureMandator ( this.cmdGetThemeInvocationStats);
			// Each call wraps the same SqlCommand field, so calls on one instance share that
			// command's parameter collection.
			cmd.SetTargetGroup ( targetGroup );
			cmd.SetTimespan ( timespanStart, timespanEnd );
			cmd.SetTheme ( theme );			
			cmd.SetTimespanAwareTargetGroups ( timespanAwareTargetGroups );
			cmd.ExecuteNonQuery();

			// calc results
			invocationsCount = cmd.GetInt ( "@invocationsCount", 0 );
			usersCount = cmd.GetInt ( "@usersCount", 0 );
			// Seconds become minutes by integer division, for example 150 seconds gives 2; the
			// fallback of -60 becomes -1.
			durationAvg = cmd.GetInt ( "@durationAvg", -60) / 60;

			// A second stored procedure runs with the same four filters to get the summed
			// duration, which the first procedure does not return.
			cmd = ConfigureMandator ( this.cmdGetThemeInvocationAvgTime);
			cmd.SetTargetGroup ( targetGroup );
			cmd.SetTimespan ( timespanStart, timespanEnd );
			cmd.SetTheme ( theme );			
			cmd.SetTimespanAwareTargetGroups ( timespanAwareTargetGroups );
			cmd.ExecuteNonQuery();

			// Same conversion as above: seconds divided by 60, truncated, with -1 when no value
			// comes back.
			durationAvgSum = cmd.GetInt ( "@durationAvgSum", -60) / 60;

		}

		/// <summary>
		/// Returns one user's history in one theme; firstSession and lastSession fall back to
		/// DateTime.MinValue, and both duration outputs fall back to -1 minute.
		/// </summary>
		public void GetUserStats ( VOUser user, VOTheme theme, out DateTime firstSession, out DateTime lastSession, 
			out int lastSessionDurationMin, out int overallSessionDurationMin, out int sessionCount, out int avgSessionDuration )
		{
			VCommand cmd = ConfigureMandator ( this.cmdGetUserStats );
			cmd.SetUser ( user );
			cmd.SetTheme ( theme );
			cmd.ExecuteNonQuery();

			// return result data in given parameters for easier use
			firstSession = cmd.GetDateTime ( "@firstSession", DateTime.MinValue );
			lastSession = cmd.GetDateTime ( "@lastSession", DateTime.MinValue );
			// Fallback -60 seconds yields -1 minute, marking a missing value.
			lastSessionDurationMin = cmd.GetInt ( "@lastSessionDurationSec", -60 ) / 60;
			overallSessionDurationMin = cmd.GetInt ( "@overallSessionDurationSec", -60) / 60;
			sessionCount = cmd.GetInt ( "@sessionCount", 0 );
			// -1 when there were no sessions, avoiding division by zero; otherwise integer
			// minutes, for example 125 minutes over 4 sessions gives 31.
			avgSessionDuration = sessionCount == 0 ? -1 : overallSessionDurationMin / sessionCount;
		}

		/// <summary>
		/// Configures some command to be used for database access with insert mandator id.
		/// </summary>
		/// <param name="cmd">Command to modify.</param>
		/// <returns>Modified command.</returns>
		internal VCommand ConfigureMandator ( System.Data.SqlClient.SqlCommand cmd )
		{
			// Guards all mandator-scoped queries; the exception names the state instead of letting
			// SetMandator receive null.
			if ( mandator == null )
				throw new Exception ( "Illegal State: mandator == null" );

			VCommand cmdMan = new VCommand ( cmd );
			cmdMan.SetMandator ( mandator );

			return cmdMan;
		}

	#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.connection = new System.Data.SqlClient.SqlConnection();
			this.cmdGetUserStats = new System.Data.SqlClient.SqlCommand();
			this.cmdGetImportDates = new System.Data.SqlClient.SqlCommand();
			this.cmdGetSeminarInvocationsCount = new System.Data.SqlClient.SqlCommand();
			this.cmdGetThemeInvocationAvgTime = new System.Data.SqlClient.SqlCommand();
			this.cmdGetThemeInvocationStats = new System.Data.SqlClient.SqlCommand();
			// 
			// connection
			// 
			this.connection.ConnectionString = "workstation id=\"sqlhost.example\";packet size=4096;user id=sa;data source=\"sqlhost.example\";persi" +
				"st security info=False;initial catalog=Veldabex";
			// 
			// cmdGetUserStats
			// 
			this.cmdGetUserStats.CommandText = "dbo.[sp_StatsUserThemeGetStats]";
			this.cmdGetUserStats.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetUserStats.Connection = this.connection;
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@user_id", System.Data.SqlDbType.Int, 4));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@firstSession", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@lastSession", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@lastSessionDurationSec", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@overallSessionDurationSec", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetUserStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@sessionCount", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// cmdGetImportDates
			// 
			this.cmdGetImportDates.CommandText = "dbo.[sp_StatsThemeGetImportDates]";
			this.cmdGetImportDates.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetImportDates.Connection = this.connection;
			this.cmdGetImportDates.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetImportDates.Parameters.Add(new System.Data.SqlClient.SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetImportDates.Parameters.Add(new System.Data.SqlClient.SqlParameter("@firstImport", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetImportDates.Parameters.Add(new System.Data.SqlClient.SqlParameter("@lastImport", System.Data.SqlDbType.DateTime, 8, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// cmdGetSeminarInvocationsCount
			// 
			this.cmdGetSeminarInvocationsCount.CommandText = "dbo.[sp_StatsSeminarGetInvocationsCount]";
			this.cmdGetSeminarInvocationsCount.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetSeminarInvocationsCount.Connection = this.connection;
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@module_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanStart", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanEnd", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanAwareTargetGroups", System.Data.SqlDbType.Int, 4));
			this.cmdGetSeminarInvocationsCount.Parameters.Add(new System.Data.SqlClient.SqlParameter("@count", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// cmdGetThemeInvocationAvgTime
			// 
			this.cmdGetThemeInvocationAvgTime.CommandText = "dbo.[sp_StatsThemeGetInvocationsAvgTime]";
			this.cmdGetThemeInvocationAvgTime.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetThemeInvocationAvgTime.Connection = this.connection;
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanStart", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanEnd", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanAwareTargetGroups", System.Data.SqlDbType.Int, 4));
			this.cmdGetThemeInvocationAvgTime.Parameters.Add(new System.Data.SqlClient.SqlParameter("@durationAvgSum", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// cmdGetThemeInvocationStats
			// 
			this.cmdGetThemeInvocationStats.CommandText = "dbo.[sp_StatsThemeGetInvocationsStats]";
			this.cmdGetThemeInvocationStats.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetThemeInvocationStats.Connection = this.connection;
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier, 16));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@targetGroup_id", System.Data.SqlDbType.Int, 4));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanStart", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanEnd", System.Data.SqlDbType.DateTime, 8));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@timespanAwareTargetGroups", System.Data.SqlDbType.Int, 4));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@invocationsCount", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@usersCount", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdGetThemeInvocationStats.Parameters.Add(new System.Data.SqlClient.SqlParameter("@durationAvg", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));

		}
	#endregion
	}
}
