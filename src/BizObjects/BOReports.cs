/*
 * Wraps the report module's stored procedures and ad-hoc SQL execution in static methods. Most
 * methods open a DbAccess, build a list of SqlParameter values, call one procedure or command and
 * close the connection in a finally block. Report definitions, report parameters, parameter types,
 * saved parameter sets and role assignments are created, changed and read this way, and optional
 * values are usually sent only when present. Execution loads a report row, turns its
 * ReportParameter list into SQL parameters, adds the current mandator, user and leaf-manager
 * values when the command text names them, runs the text and names the result tables. Helpers also
 * scan SQL text for undeclared variables and write result tables to CSV streams.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;

using System.Data;
using System.Data.SqlClient;
using Veldabex.DataAccess;
using Veldabex.Core;
using WELRODOR.Utils;
using System.Web.UI;
using System.IO;
using Veldabex.BizObjects.Exceptions;
using log4net;
using System.Collections;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Holds only static members and nested types. Inside this class the nested CommandType enum
	/// hides System.Data.CommandType, so database command types are written fully qualified below.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class BOReports
	{
		/// <summary>
		/// Logger for this class; in the shown code it is written to only when a parameter type
		/// lookup finds no row.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(BOReports));

		#region constructor
		#endregion constructor

		#region Utils

        private class Robin<T>
        {
            private string _myValue;
            public T TypedValue
            {
                get { return (T)(object)_myValue; }
                set { _myValue = value.ToString(); }
            }
        }

        /// <summary>
        /// Turns a MandatorMode name into the enum and treats null or empty as OnlyOwner.
        /// Enum.IsDefined with a string checks member names only and is case-sensitive, so
        /// "IncludeMandators" parses, while "includemandators" or the number text "1" throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static MandatorMode ParseMandatorMode(string mandatorModeString)
        {
            if (string.IsNullOrEmpty(mandatorModeString))
            {
                return MandatorMode.OnlyOwner;
            }
            if (!Enum.IsDefined(typeof(MandatorMode), mandatorModeString))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid MandatorFormat", mandatorModeString));
            }

            return ((MandatorMode)Enum.Parse(typeof(MandatorMode), mandatorModeString));
        }

        /// <summary>
        /// Uses the same name check as ParseMandatorMode but has no default. A name such as
        /// "TableResult" parses, an unknown name throws ArgumentOutOfRangeException, and null fails
        /// inside Enum.IsDefined with ArgumentNullException.
        /// </summary>
        public static ResultFormat ParseResultFormat(string resultFormatString)
        {
            if (!Enum.IsDefined(typeof(ResultFormat), resultFormatString))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid ResultFormat", resultFormatString));
            }

            return ((ResultFormat)Enum.Parse(typeof(ResultFormat), resultFormatString));
        }

        /// <summary>
        /// Parses into the nested BOReports.CommandType enum, not System.Data.CommandType, with the
        /// same case-sensitive name check as the other parsers.
        /// </summary>
        public static CommandType ParseCommandType(string typeAsString)
        {
            if (!Enum.IsDefined(typeof(CommandType), typeAsString))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid ParameterType", typeAsString));
            }

            return (CommandType)(Enum.Parse(typeof(CommandType),
                                    typeAsString));
        }

        /// <summary>
        /// Parses into the nested ParameterType enum. A name like "DateRange" succeeds, but numeric
        /// text such as "8" is rejected because only member names are checked.
        /// </summary>
        public static ParameterType ParseParameterType(string typeAsString)
        {
            if (!Enum.IsDefined(typeof(ParameterType), typeAsString))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not a valid ParameterType", typeAsString));
            }

            return (ParameterType)(Enum.Parse(typeof(ParameterType),
                                    typeAsString));
        }
		#endregion 

		#region Create / Change / Assign
        /// <summary>
        /// Entry for interactive creation: forwards to ImportReportCreate with no user name or
        /// creation date override, isImport false and no import file name.
        /// </summary>
        public static void CreateReport(Guid? report_id, Guid mandator_id, MandatorMode mandatorMode, string mandatorName, string codekey, string name, string description, string parameters, CommandType commandType, string command, string exportHandler, string adminControl, string extraParams, ResultFormat format, bool exportMultipleTablesToSheets, bool datesWithTime, int? current_user_id, string categoryCodekey, bool isUsedByMenu, bool isStandard)
        {
            ImportReportCreate(report_id, mandator_id, mandatorMode, mandatorName, codekey, name, description, parameters, commandType, command, exportHandler, adminControl, extraParams, format, exportMultipleTablesToSheets, datesWithTime, current_user_id, null, null, categoryCodekey, isUsedByMenu, isStandard, false, null);
        }

        /// <summary>
        /// Maps every report field to a parameter of sp_CreateReport. report_id, mandatorName,
        /// current_user_id, createdDateOverride and categoryCodekey are added only when present, so
        /// the procedure receives no argument for them rather than a null. Booleans go as 0 or 1,
        /// and the format goes as its integer value.
        /// </summary>
        public static void ImportReportCreate(Guid? report_id, Guid mandator_id, MandatorMode mandatorMode, string mandatorName, string codekey, string name, string description, string parameters, CommandType commandType, string command, string exportHandler, string adminControl, string extraParams, ResultFormat format, bool exportMultipleTablesToSheets, bool datesWithTime, int? current_user_id, string currentUserNameOverride, DateTime? createdDateOverride, string categoryCodekey, bool isUsedByMenu, bool isStandard, bool isImport, string importedFromFileName)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Without an id the procedure gets no @report_id. With one, the id can collide with an
            // existing report, which the procedure reports with return code 2 below.
            if (report_id.HasValue)
            {
                sqlParams.Add(new SqlParameter("@report_id", report_id.Value));
            }
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParams.Add(new SqlParameter("@mandatorMode", mandatorMode));
            // An empty mandator name is treated like null and is not sent.
            if (!string.IsNullOrEmpty(mandatorName))
            {
                sqlParams.Add(new SqlParameter("@mandatorName", mandatorName));
            }
            sqlParams.Add(new SqlParameter("@codekey", codekey));
            sqlParams.Add(new SqlParameter("@name", name));
            sqlParams.Add(new SqlParameter("@description", description));
            sqlParams.Add(new SqlParameter("@parameters", parameters));
            sqlParams.Add(new SqlParameter("@commandType_id", commandType));
            sqlParams.Add(new SqlParameter("@command", command));
            sqlParams.Add(new SqlParameter("@exportHandler", exportHandler));
            sqlParams.Add(new SqlParameter("@adminControl", adminControl));
            sqlParams.Add(new SqlParameter("@extraParams", extraParams));
            // ResultFormat is cast to int, so TableResult is sent as 2.
            sqlParams.Add(new SqlParameter("@format_id", (int)format));
            sqlParams.Add(new SqlParameter("@exportMultipleTablesToSheets", (exportMultipleTablesToSheets ? 1 : 0)));
            if( current_user_id != null )
            {
                sqlParams.Add(new SqlParameter("@current_user_id", current_user_id));
            }
            if (createdDateOverride != null)
            {
                sqlParams.Add(new SqlParameter("@createdDateOverride", createdDateOverride));
            }
            sqlParams.Add(new SqlParameter("@datesWithTime", (datesWithTime ? 1 : 0)));
            if (categoryCodekey != null)
            {
                sqlParams.Add(new SqlParameter("@categoryCodekey", categoryCodekey));
            }
            sqlParams.Add(new SqlParameter("@isUsedByMenu", (isUsedByMenu ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@isStandard", (isStandard ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@isImport", (isImport ? 1 : 0)));
            sqlParams.Add(new SqlParameter("@importedFromFileName", importedFromFileName));

            try
            {
                // Execute returns the procedure's return code. Code 2 means the given id is
                // already taken and becomes an ArgumentException that names the id and the report
                // name; other codes are not checked.
                int rtc = db.Execute("sp_CreateReport", sqlParams);
                if (rtc == 2)
                {
                    throw new ArgumentException(string.Format("id {0} for command {1} already in use for another command!", report_id, name));
                }
            }
            finally
            {
                // Closing in finally releases the connection even when the procedure call or the
                // return-code check throws.
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Interactive edit path: forwards to ImportReportChange with no overrides, isImport false
        /// and no import file name.
        /// </summary>
        public static void ChangeReport(Guid report_id, Guid mandator_id, MandatorMode mandatorMode, string mandatorName, string codekey, string name, string description, string parameters, CommandType commandType, string command, string exportHandler, string adminControl, string extraParams, ResultFormat format, bool exportMultipleTablesToSheets, bool datesWithTime, int? current_user_id, string categoryCodekey, bool isUsedByMenu, bool isStandard)
        {
            ImportReportChange(report_id, mandator_id, mandatorMode, mandatorName, codekey, name, description, parameters, commandType, command, exportHandler, adminControl, extraParams, format, exportMultipleTablesToSheets, datesWithTime, current_user_id, null, null, categoryCodekey, isUsedByMenu, isStandard, false, null);
        }

        /// <summary>
        /// Counterpart of ImportReportCreate for sp_ChangeReport. report_id is always sent because
        /// it selects the row to change, and modifiedDateOverride takes the place of the creation
        /// date override.
        /// </summary>
        public static void ImportReportChange(Guid report_id, Guid mandator_id, MandatorMode mandatorMode, string mandatorName, string codekey, string name, string description, string parameters, CommandType commandType, string command, string exportHandler, string adminControl, string extraParams, ResultFormat format, bool exportMultipleTablesToSheets, bool datesWithTime, int? current_user_id, string currentUserNameOverride, DateTime? modifiedDateOverride, string categoryCodekey, bool isUsedByMenu, bool isStandard, bool isImport, string importedFromFileName)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(new SqlParameter("@report_id", report_id));
            sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
            sqlParams.Add(new SqlParameter("@mandatorMode", mandatorMode));
            if (!string.IsNullOrEmpty(mandatorName))
            {
                sqlParams.Add(new SqlParameter("@mandatorName", mandatorName));
            }
            sqlParams.Add(new SqlParameter("@codekey", codekey));
            sqlParams.Add(new SqlParameter("@name", name));
            sqlParams.Add(new SqlParameter("@description", description));
            sqlParams.Add(new SqlParameter("@parameters", parameters));
            sqlParams.Add(new SqlParameter("@commandType_id", (int)commandType));
            sqlParams.Add(new SqlParameter("@command", command));
            sqlParams.Add(new SqlParameter("@exportHandler", exportHandler));
            sqlParams.Add(new SqlParameter("@adminControl", adminControl));
            sqlParams.Add(new SqlParameter("@extraParams", extraParams));
            sqlParams.Add(new SqlParameter("@format_id", (int)format));
            sqlParams.Add(new SqlParameter("@exportMultipleTablesToSheets", (exportMultipleTablesToSheets ? 1 : 0)));
            if (current_user_id!=null)
            {
                sqlParams.Add(new SqlParameter("@current_user_id", current_user_id));
            }
            if (modifiedDateOverride != null)
            {
                sqlParams.Add(new SqlParameter("@modifiedDateOverride", modifiedDateOverride));
            }
            sqlParams.Add(new SqlParameter("@datesWithTime", datesWithTime));
            if (categoryCodekey != null)
            {
                sqlParams.Add(new SqlParameter("@categoryCodekey", categoryCodekey));
            }
            sqlParams.Add(new SqlParameter("@isUsedByMenu", (isUsedByMenu ? 1 : 0)));
            sqlParams.Add(new SqlParameter("@isStandard", (isStandard ? 1 : 0)));
            sqlParams.Add(new SqlParameter("@isImport", (isImport ? 1 : 0)));
            sqlParams.Add(new SqlParameter("@importedFromFileName", importedFromFileName));

            try
            {
                int rtc = db.Execute("sp_ChangeReport", sqlParams);
                // Return code 1 from sp_ChangeReport means no report with this id exists and
                // becomes an ArgumentException; any other code is passed over.
                if (rtc == 1)
                {
                    throw new ArgumentException(string.Format("id {0} for command {1} does not exist!", report_id, name));
                }
            }
            finally
            {
                db.CloseConnection();
            }
        }
        /// <summary>
        /// Changes only the menu flag and selects the report by codekey rather than by id; the
        /// return code is not inspected.
        /// </summary>
        public static void SetIsUsedByMenu(String codekey, bool isUsedByMenu)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(new SqlParameter("@codekey", codekey));
            sqlParams.Add(new SqlParameter("@isUsedByMenu", (isUsedByMenu ? 1 : 0)));

            try
            {
                db.Execute("sp_ChangeReportUsedByMenu", sqlParams);
            }
            finally
            {
                db.CloseConnection();
            }
        }

		/// <summary>
		/// Links a mandator, identified by name, to the report. RemoveMandatorFromReport below
		/// sends the same pair of values to sp_RemoveMandatorFromReport.
		/// </summary>
		public static void ApplyMandatorToReport(Guid report_id, string mandatorName)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			sqlParams.Add(new SqlParameter("@mandatorName", mandatorName));

			try
			{
				db.Execute("sp_ApplyMandatorToReport", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		public static void RemoveMandatorFromReport(Guid report_id, string mandatorName)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			sqlParams.Add(new SqlParameter("@mandatorName", mandatorName));
			try
			{
				db.Execute("sp_RemoveMandatorFromReport", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the first result table of sp_GetReportMandators for the report.
		/// </summary>
		public static DataTable GetReportMandators(Guid report_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));

			try
			{
				return db.GetDataSetRows("sp_GetReportMandators", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Deletes the report row itself. Return code 1 signals that the id was not found and
		/// becomes an ArgumentException.
		/// </summary>
		public static void DeleteReportPhysical(Guid report_id)
		{
			DbAccess db = new DbAccess();

			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			try
			{
				int rtc = db.Execute("sp_DeleteReportPhysical", sqlParams);
				if (rtc == 1)
				{
					throw new ArgumentException(string.Format("command with id {0} does not exist!", report_id));
				}
			}
			finally
			{
				db.CloseConnection();
			}
		}

        /// <summary>
        /// Uses the same procedure and return-code check as DeleteReportPhysical but reports
        /// success through the return value, for callers that need a bool.
        /// </summary>
        public static bool DeleteReportWithReturnFlag(Guid report_id)
        {
            DbAccess db = new DbAccess();

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(new SqlParameter("@report_id", report_id));
            try
            {
                int rtc = db.Execute("sp_DeleteReportPhysical", sqlParams);
                if (rtc == 1)
                {
                    throw new ArgumentException(string.Format("command with id {0} does not exist!", report_id));
                }
            }
            finally
            {
                db.CloseConnection();
            }

            return true; // if exception was not thrown, we can return true, otherwise this method is interrupted
        }
        
        /// <summary>
        /// Here return code 1 means the parameter is still referenced and was not removed, so the
        /// caller gets an ArgumentException instead of a silent no-op.
        /// </summary>
        public static void DeleteReportParameterPhysical(Guid reportParameter_id)
		{
			DbAccess db = new DbAccess();

			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
			try
			{
				int rtc = db.Execute("sp_DeleteReportParameterPhysical", sqlParams);
				if (rtc == 1)
				{
					throw new ArgumentException(string.Format("parameter with id {0} is still in use!", reportParameter_id));
				}
			}
			finally
			{
				db.CloseConnection();
			}
		}
		
        /// <summary>
        /// Follows the same pattern for a parameter type: return code 1 means the type is still in
        /// use.
        /// </summary>
        public static void DeleteReportParameterTypePhysical(Guid reportParameterType_id)
		{
			DbAccess db = new DbAccess();

			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));
			try
			{
				int rtc = db.Execute("sp_DeleteReportParameterTypePhysical", sqlParams);
				if (rtc == 1)
				{
					throw new ArgumentException(string.Format("parameter type with id {0} is still in use!", reportParameterType_id));
				}
			}
			finally
			{
				db.CloseConnection();
			}
		}
		#endregion Create / Change / Assign

		#region Report Definitions
		/// <summary>
		/// Shared sentinel values for filter lists: -1 for integer keys and string.Empty for string
		/// keys, both named as meaning all values.
		/// </summary>
		public static class FirstValueInFilter
		{
			public static readonly int AllValues = -1;
			public static readonly string AllStringValues = string.Empty;
		}

		/// <summary>
		/// Each ascending key is even and its descending twin is the next odd number, e.g.
		/// CategoryAsc 8 and CategoryDesc 9; Undef is -1.
		/// </summary>
		[Serializable]
		public enum SortSpec
		{
			Undef = -1,
			NameAsc = 0,
			NameDesc = 1,
			ResultFormatAsc = 2,
			ResultFormatDesc = 3,
			CreatedByAsc = 4,
			CreatedByDesc = 5,
			CreatedDateAsc = 6,
			CreatedDateDesc = 7,
            CategoryAsc = 8,
            CategoryDesc = 9,
            ImportedFromFileNameAsc = 10,
            ImportedFromFileNameDesc = 11,
            MandatorNameAsc = 12,
            MandatorNameDesc = 13,
		}

		public static DataTable SelectReports(Guid mandator_id
                                            , AppUser user
                                            , int? categoryId
                                            , bool? isStandard
                                            , string specificToMandator
                                            , bool? isUsedByMenu
                                            , string keyword
                                            , int? resultFormat
                                            , bool? changedSinceImport
                                            , string importedFromFileName
                                            ,string orderBy
                                            , int sortOrder
                                            , int cursorPos
                                            , int? recordsPerPage
                                            , ref int recordsInDatabase)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
			sqlParams.Add(new SqlParameter("@user_id", user.UserId));
            // The two search strings get explicit NVarChar sizes of 256 and 255.
            sqlParams.Add(new SqlParameter("@keyword", SqlDbType.NVarChar, 256) { Value = DbUtil.WildcardSearch(keyword, true, true, true) });
            sqlParams.Add(new SqlParameter("@importedFromFileName", SqlDbType.NVarChar, 255) { Value = DbUtil.WildcardSearch(importedFromFileName, true, true, true)});

			if (categoryId.HasValue)
			{
                sqlParams.Add(new SqlParameter("@category_id", categoryId.Value));
			}
			if (isStandard.HasValue)
			{
                sqlParams.Add(new SqlParameter("@isStandard", isStandard.Value ? 1 : 0));
			}
			if (specificToMandator != null)
			{
				sqlParams.Add(new SqlParameter("@specificToMandator", specificToMandator));
			}
            if (isUsedByMenu.HasValue)
            {
                sqlParams.Add(new SqlParameter("@isUsedByMenu", isUsedByMenu.Value ? 1 : 0));
            }
			if (resultFormat.HasValue)
			{
				sqlParams.Add(new SqlParameter("@resultFormat", resultFormat));
			}
            if (changedSinceImport.HasValue)
            {
                sqlParams.Add(new SqlParameter("@changedSinceImport", changedSinceImport.Value ? 1 : 0));
            }
            if (recordsPerPage.HasValue)
            {
                sqlParams.Add(new SqlParameter("@recordsPerPage", recordsPerPage.Value));
            }
            sqlParams.Add(new SqlParameter("@cursorPos", cursorPos));
            if (!string.IsNullOrEmpty(orderBy))
            {
                // The column name is lower-cased before it is sent, so "Name" and "name" reach the
                // procedure as the same value.
                sqlParams.Add(new SqlParameter("@orderBy", orderBy.ToLower())); 
            }
            // Only 2 is passed through; every other value, including 0 and negative numbers,
            // becomes 1.
            sqlParams.Add(new SqlParameter("@sortOrder", (sortOrder == 2 ? 2 : 1)));
			
			// Output parameter of SqlDbType.Int with no initial value; its Value is read only
			// after the procedure has run.
			SqlParameter recordsInDatebaseParam = new SqlParameter("@recordsInDatabase", SqlDbType.Int);
			recordsInDatebaseParam.Direction = ParameterDirection.Output;
			sqlParams.Add(recordsInDatebaseParam);

			DataSet ds = null;
			try
			{
				// This GetDataSetRows overload returns the return code and hands out the DataSet
				// through the out argument.
				int rtc = db.GetDataSetRows(out ds, "sp_GetReports", sqlParams);
				if (rtc != 0)
				{
					throw new DatabaseException("sp_GetReports", rtc);
				}

				// Convert.ToInt32 is used because the output value arrives typed as object.
				recordsInDatabase = Convert.ToInt32(recordsInDatebaseParam.Value);

                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
			}
			finally
			{
                if (ds != null)
                {
                    ds.Dispose();
                }

				db.CloseConnection();
			}

			return null;
		}

		/// <summary>
		/// Reads a report by id and returns its first row, or null when the procedure yields no
		/// rows.
		/// </summary>
		public static DataRow SelectReport(Guid report_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			try
			{
				DataTable dt = db.GetDataSetRows("sp_GetReport", sqlParams).Tables[0];

				if (dt != null && dt.Rows.Count > 0)
				{
					return dt.Rows[0];
				}

				return null;
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Looks up a report by codekey; mandator_id narrows the search only when it is supplied.
		/// Returns the first row or null.
		/// </summary>
		public static DataRow SelectReport(string codekey, Guid? mandator_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@codekey", codekey));
			if (mandator_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@mandator_id", mandator_id.Value));
			}
			try
			{
				DataTable dt = db.GetDataSetRows("sp_GetReportByCodekey", sqlParams).Tables[0];

				if (dt != null && dt.Rows.Count > 0)
				{
					return dt.Rows[0];
				}

				return null;
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Converts a report whose row still carries a parameters text. Each parsed ReportParameter
		/// is assigned to the report as required, with sortOrder 0, 1, 2 in list order. The report
		/// is then saved with parameters null, command type SqlCommandOrQuery and an empty export
		/// handler, admin control and extra params, keeping all other fields from the row. The
		/// freshly read row is returned; a report without that text comes back unchanged.
		/// </summary>
		public static DataRow CheckParameters(DataRow report, AppUser user)
		{
			if (report["parameters"] != DBNull.Value)
			{
				IList<ReportParameter> parameters = ReportParameter.GetParameters(report);
				int sortOrder = 0;
				foreach (ReportParameter param in parameters)
				{
					AssignParameter((Guid) report["id"], param, sortOrder, true);
					sortOrder++;
				}

				// The flag columns are unboxed as int and compared with 1, so
				// exportMultipleTablesToSheets, datesWithTime, isUsedByMenu and isStandard must
				// arrive as integers for these casts to succeed.
				ChangeReport((Guid) report["id"], 
                    (Guid) report["mandator_id"],
                    (MandatorMode) report["mandatorMode"],
                    report.IsNull("mandatorName")?null:(string) report["mandatorName"],
                    (string) report["codekey"],
                    (string) report["name"],
                    (string) report["description"],
                    null,
                    CommandType.SqlCommandOrQuery,
                    (string) report["command"],
                    "",
                    "",
                    "",
                    (ResultFormat) report["format_id"],
                    (int) report["exportMultipleTablesToSheets"] == 1,
                    (int) report["datesWithTime"] == 1,
                    user.UserId,
                    report.IsNull("categoryCodekey") ? null : (string)report["categoryCodekey"],
                    (int)report["isUsedByMenu"] == 1,
                    (int)report["isStandard"] == 1);

				// Re-reads the report so the caller gets the values written by the change rather
				// than the row passed in.
				return SelectReport((Guid) report["id"]);
			}

			return report;
		}

		/// <summary>
		/// Builds one ReportResultFormat per row from id, format_id cast to ResultFormat, and
		/// sortOrder, keeping the order in which the procedure returns the rows.
		/// </summary>
		public static List<ReportResultFormat> GetReportFormatList(Guid report_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			try
			{
				DataTable dt = db.GetDataSetRows("sp_GetReportFormatList", sqlParams).Tables[0];

				List<ReportResultFormat> formatList = new List<ReportResultFormat>();

				foreach (DataRow row in dt.Rows)
				{
					ReportResultFormat format = new ReportResultFormat((Guid) row["id"], (ResultFormat) row["format_id"], (int) row["sortOrder"]);
					formatList.Add(format);
				}

				return formatList;
			}
			finally
			{
				db.CloseConnection();
			}
		}
		#endregion Report Definitions

		#region Report Parameters

		/// <summary>
		/// Lists the parameters visible to a mandator; parameter_id, when given, is passed on to
		/// narrow the result.
		/// </summary>
		public static DataTable SelectAllReportParameters(Guid mandator_id, Guid? parameter_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
			if (parameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@parameter_id", parameter_id.Value));
			}
			try
			{
				return db.GetDataSetRows("sp_GetAllReportParameters", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Links a parameter to a parameter type through sp_ApplyParameterTypeForParameter; the
		/// return code is not checked.
		/// </summary>
		public static void SetParameterTypeToParameter(Guid parameter_id, Guid parameterType_id)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();
			sqlParams.Add(new SqlParameter("@parameter_id", parameter_id));
			sqlParams.Add(new SqlParameter("@parameterType_id", parameterType_id));

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_ApplyParameterTypeForParameter", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Creates a parameter by calling the shared private UpdateReportParameter with no id, and
		/// returns the table the procedure produces.
		/// </summary>
		public static DataTable CreateReportParameter(Guid? mandator_id, bool isSystemParameter, string name, string queryParameterName)
		{
			return UpdateReportParameter(null, mandator_id, isSystemParameter, name, queryParameterName, null, null, null, null, null, null, null, null, false);
		}

		/// <summary>
		/// Updates the parameter's own fields only. All per-report and per-type values are null and
		/// are therefore not sent.
		/// </summary>
		public static void UpdateReportParameter(Guid reportParameter_id, Guid? mandator_id, bool isSystemParameter, string name, string queryParameterName)
		{
			UpdateReportParameter(reportParameter_id, mandator_id, isSystemParameter, name, queryParameterName, null, null, null, null, null, null, null, null, false);
		}

		/// <summary>
		/// Updates a parameter together with its settings on one report. report_id is sent, while
		/// the type id and disableParameter stay null.
		/// </summary>
		public static void UpdateReportParameterForReport(Guid reportParameter_id, Guid? mandator_id, bool isSystemParameter, string name, string queryParameterName, Guid report_id, bool? isRequired, string contextName, string defaultValue, int? widthPixels, ReportParameter.RenderHints? renderHint, bool allowMultiSelect)
		{
			UpdateReportParameter(reportParameter_id, mandator_id, isSystemParameter, name, queryParameterName, report_id, null, isRequired, contextName, defaultValue, widthPixels, renderHint, null, allowMultiSelect);
		}

		/// <summary>
		/// Updates a parameter within a parameter type. Unlike the report variant it can set
		/// disableParameter, and report_id stays null.
		/// </summary>
		public static void UpdateReportParameterForParameterType(Guid reportParameter_id, Guid? mandator_id, bool isSystemParameter, string name, string queryParameterName, Guid parameterType_id, bool? isRequired, string contextName, string defaultValue, int? widthPixels, ReportParameter.RenderHints? renderHint, ReportParameter.DisableParameterSetting? disableParameter, bool allowMultiSelect)
		{
			UpdateReportParameter(reportParameter_id, mandator_id, isSystemParameter, name, queryParameterName, null, parameterType_id, isRequired, contextName, defaultValue, widthPixels, renderHint, disableParameter, allowMultiSelect);
		}

		/// <summary>
		/// Builds the arguments of sp_UpdateReportParameter for all four public wrappers. Nullable
		/// inputs are added only when they hold a value, so each wrapper decides which values the
		/// procedure receives. isSystemParameter and allowMultiSelect are always sent as 0 or 1.
		/// The first result table is returned; CreateReportParameter uses it, and the update
		/// wrappers discard it.
		/// </summary>
		private static DataTable UpdateReportParameter(Guid? reportParameter_id, Guid? mandator_id, bool isSystemParameter, string name, string queryParameterName, Guid? report_id, Guid? reportParameterType_id, bool? isRequired, string contextName, string defaultValue, int? widthPixels, ReportParameter.RenderHints? renderHint, ReportParameter.DisableParameterSetting? disableParameter, bool allowMultiSelect)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();
			if (reportParameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id.Value));
			}
			if (mandator_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@mandator_id", mandator_id.Value));
			}
			sqlParams.Add(new SqlParameter("@isSystemParameter", (isSystemParameter ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@name", name));
			sqlParams.Add(new SqlParameter("@queryParameterName", queryParameterName));
			if (report_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@report_id", report_id.Value));
			}
			if (reportParameterType_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id.Value));
			}
			if (isRequired.HasValue)
			{
				sqlParams.Add(new SqlParameter("@isRequired", (isRequired.Value ? 1 : 0)));
			}
			if (contextName != null)
			{
				sqlParams.Add(new SqlParameter("@contextName", contextName));
			}
			if (defaultValue != null)
			{
				sqlParams.Add(new SqlParameter("@defaultValue", defaultValue));
			}
			if (widthPixels.HasValue)
			{
				sqlParams.Add(new SqlParameter("@widthPixels", widthPixels.Value));
			}
			// renderHint and disableParameter are sent as the enum values unwrapped from their
			// nullables.
			if (renderHint != null)
			{
				sqlParams.Add(new SqlParameter("@renderHint", renderHint.Value));
			}
			if (disableParameter != null)
			{
				sqlParams.Add(new SqlParameter("@disableParameter", disableParameter.Value));
			}
			sqlParams.Add(new SqlParameter("@allowMultiSelect", allowMultiSelect ? 1 : 0));

			DbAccess db = new DbAccess();
			try
			{
				return db.GetDataSetRows("sp_UpdateReportParameter", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Creates or updates a parameter type; without reportParameterType_id the procedure
		/// receives no id. datatype goes as the ParameterType member name, e.g. "IntegerDDL", not
		/// its number. query, report_id and the two data field names are sent only when not null.
		/// </summary>
		public static void UpdateReportParameterType(Guid? reportParameterType_id, Guid? mandator_id, bool isSystemParameterType, string name, ParameterType datatype, string query, Guid? report_id, string dataValueField, string dataTextField)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();
			if (reportParameterType_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id.Value));
			}
			if (mandator_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@mandator_id", mandator_id.Value));
			}
			sqlParams.Add(new SqlParameter("@isSystemParameterType", (isSystemParameterType ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@name", name));
			sqlParams.Add(new SqlParameter("@datatype", datatype.ToString()));
			if (query != null)
			{
				sqlParams.Add(new SqlParameter("@query", query));
			}
			if (report_id != null)
			{
				sqlParams.Add(new SqlParameter("@report_id", report_id.Value));
			}
			if (dataValueField != null)
			{
				sqlParams.Add(new SqlParameter("@dataValueField", dataValueField));
			}
			if (dataTextField != null)
			{
				sqlParams.Add(new SqlParameter("@dataTextField", dataTextField));
			}

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_UpdateReportParameterType", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns all parameter types for the mandator as the first result table.
		/// </summary>
		public static DataTable SelectAllReportParameterTypes(Guid mandator_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
			try
			{
				return db.GetDataSetRows("sp_GetAllReportParameterTypes", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the single row of a parameter type. When the table is empty, Rows[0] throws
		/// IndexOutOfRangeException, which is logged with the id and rethrown to the caller.
		/// </summary>
		public static DataRow SelectReportParameterType(Guid reportParameterType_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));

			try
			{
				DataTable dt = db.GetDataSetRows("sp_GetReportParameterType", sqlParams).Tables[0];
				try
				{
					return dt.Rows[0];
				}
				catch (IndexOutOfRangeException e)
				{
					log.ErrorFormat("Problem with retrieving parameter type {0}", reportParameterType_id);
					throw e;
				}
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the first result table of sp_GetReportParameter for one parameter id.
		/// </summary>
		public static DataTable SelectReportParameter(Guid parameter_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@parameter_id", parameter_id));

			try
			{
				return db.GetDataSetRows("sp_GetReportParameter", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Lists the parameters assigned to a report, optionally narrowed to one parameter.
		/// </summary>
		public static DataTable SelectReportParameters(Guid report_id, Guid? parameter_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			if (parameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@parameter_id", parameter_id.Value));
			}
			try
			{
				return db.GetDataSetRows("sp_GetReportParameters", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Same lookup as SelectReportParameters, but for the parameters attached to a parameter
		/// type.
		/// </summary>
		public static DataTable SelectReportParameterTypeParameters(Guid reportParameterType_id, Guid? parameter_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));
			if (parameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@parameter_id", parameter_id.Value));
			}
			try
			{
				return db.GetDataSetRows("sp_GetReportParameterTypeParameters", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Flattens ReportParameter objects into a DataTable with fixed columns for display. Each
		/// row takes the type's Name, the parameter's dependency list text, and a localised
		/// description of its DisableParameter setting resolved through the user's resources.
		/// </summary>
		public static DataTable ConvertParameterListToTable(IList<ReportParameter> parameterList, AppUser user)
		{
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("ID", typeof (Guid)));
			dt.Columns.Add(new DataColumn("name", typeof (string)));
			dt.Columns.Add(new DataColumn("queryParameterName", typeof (string)));
			dt.Columns.Add(new DataColumn("typeName", typeof (string)));
			dt.Columns.Add(new DataColumn("dependencies", typeof (string)));
			dt.Columns.Add(new DataColumn("disableParameter", typeof (string)));
			dt.Columns.Add(new DataColumn("isRequired", typeof (bool)));
			dt.Columns.Add(new DataColumn("usedByCount", typeof (int)));

			foreach (ReportParameter parameter in parameterList)
			{
				DataRow dr = dt.NewRow();
				dr[ "ID" ] = parameter.Id;
				dr[ "name" ] = parameter.Name;
				dr[ "queryParameterName" ] = parameter.QueryParameterName;
				dr[ "typeName" ] = parameter.Type.Name;
				dr[ "dependencies" ] = parameter.GetDependencyList();
				dr[ "disableParameter" ] = GetDisableParameterDescription(parameter.DisableParameter.ToString(), user);
				dr[ "isRequired" ] = parameter.IsRequired;
				dr[ "usedByCount" ] = parameter.UsedByCount;

				dt.Rows.Add(dr);
			}
			return dt;
		}

		/// <summary>
		/// Builds the resource key by appending the given text to a fixed prefix, so the text must
		/// match the key suffix in the user's resources exactly.
		/// </summary>
		public static string GetDisableParameterDescription(string parameterType, AppUser user)
		{
			return user.ResourceString(string.Format("AdminTool.AdminReports.DisableParameter.Dynamic.{0}", parameterType));
		}

		/// <summary>
		/// Same lookup pattern as GetDisableParameterDescription, with the ParameterType prefix
		/// instead.
		/// </summary>
		public static string GetParameterTypeDescription(string parameterType, AppUser user)
		{
			return user.ResourceString(string.Format("AdminTool.AdminReports.ParameterType.Dynamic.{0}", parameterType));
		}

		public static List<string> FindMissingParameters(string command, IList<ReportParameter> reportParameters)
		{
			List<string> queryParameters = FindSQLParameters(command);

			List<string> missingParameters = new List<string>();
			foreach (string queryParameter in queryParameters)
			{
				bool isContained = false;
				foreach (ReportParameter parameter in reportParameters)
				{
					if (parameter.QueryParameterName.Contains(","))
					{
						isContained |= parameter.QueryParameterName.Contains(queryParameter);
					}
					else
					{
						isContained |= parameter.QueryParameterName.Equals(queryParameter);	
					}
				}
				if (!isContained)
				{
					missingParameters.Add(queryParameter);
				}
			}
			return missingParameters;
		}

		public static List<string> FindSQLParameters(string command)
		{
			List<string> missingParameters = new List<string>();
			HashSet<string> parameterSet = new HashSet<string>();

			// Removes line comments up to their newline, and block comments, so variables that
			// appear only in comments are not reported.
			Regex comments = new Regex(@"(--.*\n|/\*(.|\n)*?\*/)");
			Regex body = new Regex(@"DECLARE\s*(@([0-9]|[a-z]|[A-Z]|_|-)*)", RegexOptions.IgnoreCase);
			// Matches double-at names such as @@ROWCOUNT so they are deleted before single
			// variables are scanned.
			Regex errorVariable = new Regex(@"(@@([0-9]|[a-z]|[A-Z]|_|-)*)");
			Regex declaredVariables = new Regex(@"(@([0-9]|[a-z]|[A-Z]|_|-)*).*=.*@");
			Regex variable = new Regex(@"(@([0-9]|[a-z]|[A-Z]|_|-)*)");

			//@something = somethingelse@ ... not sure about this one, but it is such that somethingelse...@ will be found as a name
			command = comments.Replace(command, "");
			command = errorVariable.Replace(command, "");
			command = declaredVariables.Replace(command, "@");
			// Runs after the assignment rewrite; only the one name directly after each DECLARE is
			// collected as a local.
			foreach (Match m in body.Matches(command))
			{
				foreach (Match m1 in variable.Matches(m.Value))
				{
					parameterSet.Add(m1.Value);
				}
			}
			// These values are supplied by ExecuteCommand itself and are never reported as
			// missing.
			parameterSet.Add("@current_mandator_id");
			parameterSet.Add("@current_user_id");
			parameterSet.Add("@current_mandator_childManagersOnly");
			// Removing the DECLARE clauses keeps the declared names from being matched again in
			// the final scan.
			command = body.Replace(command, "");
			// Dropping "_start" and "_end" makes a pair such as @period_start and @period_end
			// appear as the single name @period, reported once.
			command = command.Replace("_start", "");
			command = command.Replace("_end", "");
			// The HashSet excludes known names and also keeps each missing name from being added
			// twice.
			foreach (Match m in variable.Matches(command))
			{
				if (!parameterSet.Contains(m.Value))
				{
					missingParameters.Add(m.Value);
					parameterSet.Add(m.Value);
				}
			}
			return missingParameters;
		}

		/// <summary>
		/// Passes the direction value through unchanged; sp_MoveReportParameter gives it its
		/// meaning.
		/// </summary>
		public static void MoveParameterForReport(Guid report_id, Guid reportParameter_id, int direction)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
			sqlParams.Add(new SqlParameter("@direction", direction));

			try
			{
				db.Execute("sp_MoveReportParameter", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Moves a parameter's position within a parameter type in the same way, through
		/// sp_MoveReportParameterForType.
		/// </summary>
		public static void MoveParameterForType(Guid reportParameterType_id, Guid reportParameter_id, int direction)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));
			sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
			sqlParams.Add(new SqlParameter("@direction", direction));

			try
			{
				db.Execute("sp_MoveReportParameterForType", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Attaches a parameter to a report. A parameter with an Id is linked by that id. One
		/// without an Id is described to the procedure by its query name, plus its display name and
		/// type member name when set. sortOrder is left out when null, and isRequired goes as 0 or
		/// 1.
		/// </summary>
		public static void AssignParameter(Guid report_id, ReportParameter param, int? sortOrder, bool isRequired)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			if (sortOrder.HasValue)
			{
				sqlParams.Add(new SqlParameter("@sortOrder", sortOrder.Value));
			}
			sqlParams.Add(new SqlParameter("@isRequired", (isRequired ? 1 : 0)));

			if (param.Id != null)
			{
				sqlParams.Add(new SqlParameter("@reportParameter_id", param.Id.Value));
			}
			else
			{
				sqlParams.Add(new SqlParameter("@queryParameterName", param.QueryParameterName));
				if (param.Name != null)
				{
					sqlParams.Add(new SqlParameter("@name", param.Name));
				}
				if (param.Type != null)
				{
					sqlParams.Add(new SqlParameter("@type", param.Type.Type.ToString()));
				}
			}

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_ApplyReportParameterToReport", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Type-level counterpart of AssignParameter that links only by id; param.Id.Value throws
		/// InvalidOperationException when the parameter has no id.
		/// </summary>
		public static void AssignParameterToParameterType(Guid reportParameterType_id, ReportParameter param, int? sortOrder, bool isRequired)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));
			if (sortOrder.HasValue)
			{
				sqlParams.Add(new SqlParameter("@sortOrder", sortOrder.Value));
			}
			sqlParams.Add(new SqlParameter("@isRequired", (isRequired ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@reportParameter_id", param.Id.Value));
			
			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_ApplyReportParameterToParameterType", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Detaches one parameter from a report through the shared helper.
		/// </summary>
		public static void RemoveParameter(Guid report_id, Guid reportParameter_id)
		{
			RemoveParameterInternal(report_id, reportParameter_id);
		}

		/// <summary>
		/// Detaches the report's parameters by sending only the report id to the procedure.
		/// </summary>
		public static void RemoveParameters(Guid report_id)
		{
			RemoveParameterInternal(report_id, null);
		}

		private static void RemoveParameterInternal(Guid report_id, Guid? reportParameter_id)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			if (reportParameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id.Value));
			}

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_RemoveReportParameterFromReport", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Detaches one parameter from a parameter type.
		/// </summary>
		public static void RemoveParameterFromType(Guid reportParameterType_id, Guid reportParameter_id)
		{
			RemoveParametersFromTypeInternal(reportParameterType_id, reportParameter_id);
		}

		/// <summary>
		/// Sends only the type id, the type-level counterpart of RemoveParameters.
		/// </summary>
		public static void RemoveParametersFromType(Guid reportParameterType_id)
		{
			RemoveParametersFromTypeInternal(reportParameterType_id, null);
		}

		/// <summary>
		/// Shared body of the type-level removals; the parameter id is optional, as in
		/// RemoveParameterInternal.
		/// </summary>
		private static void RemoveParametersFromTypeInternal(Guid reportParameterType_id, Guid? reportParameter_id)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterType_id", reportParameterType_id));
			if (reportParameter_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id.Value));
			}

			DbAccess db = new DbAccess();
			try
			{
				db.Execute("sp_RemoveReportParameterFromParameterType", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}
		#endregion  Report Parameters

		#region Report Parameter Sets
		public static Guid SaveReportParameterSet(Guid? id, Guid report_id, Guid mandator_id, string name, bool executeAsUnitTest, int current_user_id, bool clearValues)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			if (id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@id", id.Value));
			}
			sqlParams.Add(new SqlParameter("@report_id", report_id));
			sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
			sqlParams.Add(new SqlParameter("@name", name));
			sqlParams.Add(new SqlParameter("@executeAsUnitTest", (executeAsUnitTest ? 1 : 0)));
			sqlParams.Add(new SqlParameter("@current_user_id", current_user_id));
			sqlParams.Add(new SqlParameter("@clearValues", (clearValues ? 1 : 0)));

			SqlParameter newId = new SqlParameter("@new_id", SqlDbType.UniqueIdentifier);
			newId.Direction = ParameterDirection.Output;
			sqlParams.Add(newId);
			try
			{
				db.Execute("sp_SaveReportParameterSet", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
			return (Guid) newId.Value;
		}
		
        /// <summary>
        /// Deletes a parameter set by id; the return code is not inspected.
        /// </summary>
        public static void DeleteReportParameterSetPhysical(Guid id)
		{
			DbAccess db = new DbAccess();


			List<SqlParameter> sqlParams = new List<SqlParameter>();
			sqlParams.Add(new SqlParameter("@id", id));
			try
			{
				db.Execute("sp_DeleteReportParameterSetPhysical", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Stores one text value for one parameter in a set.
		/// </summary>
		public static void SaveReportParameterSetValue(Guid reportParameterSet_id, Guid reportParameter_id, string value)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
			sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
			sqlParams.Add(new SqlParameter("@value", value));

			try
			{
				db.Execute("sp_SaveReportParameterSetValue", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}
		
		public static void SaveReportParameterSetValues(Guid reportParameterSet_id, Guid reportParameter_id, List<string> values)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
			sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
            sqlParams.Add(DbUtil.Param("@values", values));

			try
			{
				db.Execute("sp_SaveReportParameterSetValues", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Returns the set's first row; Rows[0] throws when no set has this id.
		/// </summary>
		public static DataRow GetReportParameterSet(Guid reportParameterSet_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
			try
			{
				return db.GetDataSetRows("sp_GetReportParameterSet", sqlParams).Tables[0].Rows[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}

		/// <summary>
		/// Resolves a set name for a report and mandator to its id, read from the
		/// reportParameterSet_id column of the first row; an unknown name throws on Rows[0].
		/// </summary>
		public static Guid GetParameterSetId(Guid report_id, Guid mandator_id, string parameterSetName)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@report_id", report_id));
			sqlParams.Add(new SqlParameter("@mandator_id", mandator_id));
			sqlParams.Add(new SqlParameter("@parameterSetName", parameterSetName));

			try
			{
				return (Guid) db.GetDataSetRows("sp_GetReportParameterSetByName", sqlParams).Tables[0].Rows[0]["reportParameterSet_id"];
			}
			finally
			{
				db.CloseConnection();
			}
		}
		
		/// <summary>
		/// Lists parameter sets. Each filter is sent only when it has a value, so passing three
		/// nulls sends no parameters at all.
		/// </summary>
		public static DataTable GetReportParameterSets(Guid? report_id, Guid? mandator_id, bool? executeAsUnitTest)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			if (report_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@report_id", report_id.Value));
			}
			if (mandator_id.HasValue)
			{
				sqlParams.Add(new SqlParameter("@mandator_id", mandator_id.Value));
			}
			if (executeAsUnitTest.HasValue)
			{
				sqlParams.Add(new SqlParameter("@executeAsUnitTest", (executeAsUnitTest.Value ? 1 : 0)));
			}
			try
			{
				return db.GetDataSetRows("sp_GetReportParameterSets", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}
		
		/// <summary>
		/// Returns the stored single values of a set, with reportParameter_id and value columns as
		/// read by ApplyParameterSet.
		/// </summary>
		public static DataTable GetReportParameterSetValues(Guid reportParameterSet_id)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
			try
			{
				return db.GetDataSetRows("sp_GetReportParameterSetValues", sqlParams).Tables[0];
			}
			finally
			{
				db.CloseConnection();
			}
		}
		
        /// <summary>
        /// Returns the stored values of one multi-select parameter in a set, one row per value.
        /// </summary>
        public static DataTable GetReportParameterSetMultiValues(Guid reportParameterSet_id, Guid reportParameter_id)
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
            sqlParams.Add(new SqlParameter("@reportParameter_id", reportParameter_id));
            
            try
            {
                return db.GetDataSetRows("sp_GetReportParameterSetMultiValues", sqlParams).Tables[0];
            }
            finally
            {
                db.CloseConnection();
            }
        }

		/// <summary>
		/// Loads a saved set into the given parameters and first clears Value and Values on each,
		/// so a parameter without stored data ends up empty. A single-select parameter takes the
		/// value column of its matching row; if several rows match, the last one wins. Each
		/// multi-select parameter issues its own query and receives all its values as strings.
		/// </summary>
		public static void ApplyParameterSet(Guid reportParameterSetId, IList<ReportParameter> parameters)
		{
			DataTable dt = GetReportParameterSetValues(reportParameterSetId);
			foreach (ReportParameter parameter in parameters)
            {
                parameter.Value = null;
                parameter.Values = null;
                if (!parameter.AllowMultiSelect)
                {
				foreach (DataRow parameterRow in dt.Rows)
				{
                    if (parameter.Id.Equals((Guid)parameterRow["reportParameter_id"]))
					{
						parameter.Value = parameterRow["value"].ToString();
					}
				}
            }
                else
                {
                    // parameter.Id.Value requires every multi-select parameter to have an id.
                    DataTable residTable = GetReportParameterSetMultiValues(reportParameterSetId, parameter.Id.Value);

                    List<String> ids = new List<string>();
                    foreach (DataRow residRow in residTable.Rows)
                    {
                        ids.Add(residRow["value"].ToString());
                    }
                    parameter.Values = ids;

                }
            }
		}

		/// <summary>
		/// Records the result of a unit-test run for the set as 1 for passed or 0 for failed.
		/// </summary>
		public static void RegisterUnitTest(Guid reportParameterSet_id, bool passed)
		{
			DbAccess db = new DbAccess();
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			sqlParams.Add(new SqlParameter("@reportParameterSet_id", reportParameterSet_id));
			sqlParams.Add(new SqlParameter("@passed", (passed ? 1 : 0)));
			try
			{
				 db.Execute("sp_RegisterUnitTest", sqlParams);
			}
			finally
			{
				db.CloseConnection();
			}
		}
		#endregion  Report Parameter Sets

		#region Report to Role
		/// <summary>
		/// Links a role to a report through sp_ApplyReportToRole.
		/// </summary>
		public static void AssignReportToRole(Guid reportId, int roleId)
		{
            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@report_id", reportId));
            spParams.Add(new SqlParameter("@role_id", roleId));

            DbAccess db = new DbAccess();
            try
            {
                db.Execute("sp_ApplyReportToRole", spParams);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// With roleId null only the report id is sent to sp_RemoveReportFromRole.
        /// </summary>
        public static void RemoveReportToRole(Guid reportId, int? roleId)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@report_id", reportId));
            if( roleId != null)
            {
                spParams.Add(new SqlParameter("@role_id", roleId));
            }

            DbAccess db = new DbAccess();
            try
            {
                db.Execute("sp_RemoveReportFromRole", spParams);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// Copies the role_id column of each row into an array sized by the row count; a missing
        /// DataSet or an empty table list gives null.
        /// </summary>
        public static int[] GetRolesForReport(Guid reportId)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@report_id", reportId));

            DbAccess db = new DbAccess();
            DataSet ds = null;
            try
            {
                ds = db.GetDataSetRows("sp_GetRolesForReport", spParams);
                if (ds == null ||
                    (ds.Tables.Count < 1) ||
                    (ds.Tables[0].Rows.Count < 0))
                {
                    return null;
                }

                int[] roleIds = new int[ds.Tables[0].Rows.Count];
                int idx = 0;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    roleIds[idx++] = (int) row["role_id"];
                }

                return roleIds;
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
                db.CloseConnection();
            }
        }

		#endregion Report to Role

		#region Execution
		/// <summary>
		/// Entry point by codekey. A mandator name, when given, is resolved to its id and narrows
		/// the report lookup. The parameter value string is applied to the report's parameters by
		/// ReportParameter.SetParameters, and execution continues in the id overload.
		/// </summary>
		public static DataSet ExecuteReport(String codekey, String mandatorName, AppUser user, String parameterValues)
		{
			Guid? mandatorId = null;
			if (mandatorName != null)
			{
				mandatorId = BOMandator.MandantId(mandatorName);
			}
			DataRow report = SelectReport(codekey, mandatorId);
			IList<ReportParameter> parameters = ReportParameter.SetParameters(report, parameterValues);
			return ExecuteReport(mandatorId, user, (Guid)report["id"], parameters);
		}

        /// <summary>
        /// Writes a table as delimited text into memory and returns a reader over it. separator
        /// defaults to ';', a marks value of 0 writes fields without surrounding characters, and
        /// headers are optional. Example: columns a, b and one row 1, x, with separator null, marks
        /// '"' and headers on, give the lines "a";"b" and "1";"x".
        /// </summary>
        public static StreamReader ConvertTableToCSVFile(DataTable table, char? separator, char marks, Encoding encoding, bool includeHeaders)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter wrtr = new StreamWriter(ms, encoding ?? System.Text.Encoding.UTF8);
            ArrayList fields = new ArrayList();
            if (!separator.HasValue)
            {
                separator = ';';
            }
            if (encoding == null)
            {
                encoding = System.Text.Encoding.UTF8;
            }

            if (includeHeaders)
            {
                fields.Clear();
                foreach (DataColumn col in table.Columns)
                {
                    if (marks == 0)
                    {
                        fields.Add(col.ColumnName);
                    }
                    else
                    {
                        fields.Add(marks.ToString() + col.ColumnName + marks.ToString());
                    }
                }
                // ArrayList.ToArray with the String type produces the string[] that String.Join
                // needs.
                wrtr.WriteLine(String.Join(separator.ToString(), (string[])fields.ToArray(System.Type.GetType("System.String"))));
            }

            foreach (DataRow row in table.Rows)
            {
                fields.Clear();
                for (int i = 0; i < row.ItemArray.Length; i++)
                {
                    if (marks == 0)
                    {
                        fields.Add(row[i].ToString());
                    }
                    else
                    {
                        fields.Add(marks.ToString() + row[i].ToString() + marks.ToString());
                    }
                }
                wrtr.WriteLine(String.Join(separator.ToString(), (string[])fields.ToArray(System.Type.GetType("System.String"))));
            }
            wrtr.Flush();  // to ensure that everything is written
            // The bytes are copied into a new stream before closing, because closing the writer
            // also closes ms. The copy starts at position 0, so the returned reader reads from the
            // beginning.
            MemoryStream outputStream = new MemoryStream(ms.ToArray());
            wrtr.Close();
            ms.Close();

            // The caller owns the returned reader and the memory stream beneath it.
            StreamReader rdr = new StreamReader(outputStream);

            return rdr;

        }

	    /// <summary>
	    /// Writes a single-row table as one line per column: name, separator, value, with no header
	    /// and no quoting. Example: a row with total 5 and open 2 becomes "total;5" and "open;2".
	    /// Any row count other than one throws ArgumentException.
	    /// </summary>
	    public static StreamReader ConvertKeyValuePairsToCSVFile(DataTable table, char? separator, Encoding encoding)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter wrtr = new StreamWriter(ms, encoding ?? System.Text.Encoding.UTF8);
            if (table.Rows.Count != 1)
            {
                throw new ArgumentException(string.Format("Table has {0} rows, must have exactly one row!", table.Rows.Count));
            }

            if (!separator.HasValue)
            {
                separator = ';';
            }
            if (encoding == null)
            {
                encoding = System.Text.Encoding.UTF8;
            }

            DataRow row = table.Rows[0];
            foreach (DataColumn column in table.Columns)
            {
                wrtr.WriteLine(string.Format("{0}{1}{2}", column.ColumnName, separator, row[column.ColumnName]));
            }

            wrtr.Flush();   // to ensure that everything is written
            MemoryStream outputStream = new MemoryStream(ms.ToArray());
            wrtr.Close();
            ms.Close();

            StreamReader rdr = new StreamReader(outputStream);

            return rdr;

	    }
    										   
		/// <summary>
		/// Compares two parameter lists by count and then position by position with Equals, from
		/// the last index down; returns true only when the counts and every position match.
		/// </summary>
		private static bool ParameterListComparer(IList<ReportParameter> list1, IList<ReportParameter> list2)
		{
			if (list1.Count != list2.Count)
			{
				return false;
			}

			for (int idx = list1.Count - 1; idx >= 0; idx--)
			{
				if (!list1[ idx ].Equals(list2[ idx ]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Loads the report, runs its command text through ExecuteCommand with the mandator id or
		/// Guid.Empty when none is given, and names the result tables. A table right after a data
		/// table whose first cell reads "format info" or "style", in any case, is named after that
		/// table with "_style". Every other table gets the next table_N. Example: data, style,
		/// data, data become table_0, table_0_style, table_1, table_2.
		/// </summary>
		public static DataSet ExecuteReport(Guid? mandator_id, AppUser user, Guid report_id, IList<ReportParameter> parameters)
		{
			DataRow report = SelectReport(report_id);
			string command = report["command"].ToString();

			DataSet ds = ExecuteCommand(mandator_id.GetValueOrDefault(), user, command, parameters);
			if (ds != null)
			{
				string headingTable = null;
				int tableNumber = 0;
				for (int i = 0; i < ds.Tables.Count; i++)
				{
					DataTable table = ds.Tables[i];
					// headingTable is null at the start and right after a style table, so the next
					// table is always named as data even if its first cell says "style".
					if (headingTable == null)
					{
						headingTable = string.Format("table_{0}", tableNumber++);
						table.TableName = headingTable;
					}
					else
					{
						if ((table.Rows.Count > 0) && 
							(table.Rows[ 0 ][ 0 ].ToString().ToLower().Equals("format info") || 
									table.Rows[ 0 ][ 0 ].ToString().ToLower().Equals("style")))
						{
							table.TableName = headingTable + "_style";
							headingTable = null;
						}
						else
						{
							headingTable = string.Format("table_{0}", tableNumber++);
							table.TableName = headingTable;
						}
					}
				}
			}
			return ds;
		}

        /// <summary>
        /// Builds SQL parameters from the report parameters, adds the global values the text refers
        /// to, and runs the text as a plain command. A DateRange parameter expands into two SQL
        /// parameters, OrgUnitTg into one per list, and every other type into one. A non-zero
        /// return code raises DatabaseException, and a result without tables gives null.
        /// </summary>
        public static DataSet ExecuteCommand(Guid mandator_id, AppUser user, string command, IList<ReportParameter> parameters)
		{
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			// add parameters from list
			foreach (ReportParameter parameter in parameters)
			{
                if (parameter.Type.Type == ParameterType.DateRange)
                {
                    List<SqlParameter> dateRangeParameters = GetSqlParameterDateRange(parameter);
                    sqlParams.Add(dateRangeParameters[0]);
                    sqlParams.Add(dateRangeParameters[1]);
                }
                else if (parameter.Type.Type == ParameterType.OrgUnitTg)
                {
                    List<SqlParameter> orgUnitTgParameter = GetSqlParameterOrgUnitTg(parameter);
                    sqlParams.AddRange(orgUnitTgParameter);
                }
                else
                {
				sqlParams.Add(GetSqlParameter(parameter));
            }
			}

			// add global values (e.g. @current_user_id) needed as parameters for this query
			// 1. Mandator
			if (command.Contains("@current_mandator_id"))
			{
				// Each global value is added only when the command text contains its name, found
				// by a plain case-sensitive substring search.
				ReportParameter mandator = new ReportParameter("@current_mandator_id", null, ParameterType.Mandator);
				mandator.Value = mandator_id.ToString();
				sqlParams.Add(GetSqlParameter(mandator));
			}

			// 2. Username
			if (command.Contains("@current_user_id"))
			{
				// A command naming @current_user_id needs a user; without one an
				// ArgumentNullException carrying the command text is thrown before any database
				// call.
				ReportParameter currentUser = new ReportParameter("@current_user_id", null, ParameterType.User);
				if (user == null)
				{
					throw new ArgumentNullException(string.Format("Statement {0} has parameter @current_user_id, but user is null!", command));
				}
				currentUser.Value = user.UserId.ToString();
				sqlParams.Add(GetSqlParameter(currentUser));
			}

			// 3. leaf managers only
			if (command.Contains("@current_mandator_childManagersOnly"))
			{
				// Sent as the text "1" or "0" and converted through the Integer type. The value is
				// 1 only when the user lacks FcnIsAuthorizedForEvalOfOrgUnits and the mandator's
				// statistics set LeafManagersOnly.
				ReportParameter leafManagersOnly = new ReportParameter("@current_mandator_childManagersOnly", null, ParameterType.Integer);
				if ((user == null) ||
					(user.Mandator == null))
				{
					throw new ArgumentNullException(string.Format("Statement {0} has parameter @current_mandator_childManagersOnly, but mandator is null!", command));
				}
                leafManagersOnly.Value = (!user.HasFunction(Function.FcnIsAuthorizedForEvalOfOrgUnits) && user.Mandator.Statistics.LeafManagersOnly) ? "1" : "0";
				sqlParams.Add(GetSqlParameter(leafManagersOnly));
			}
			
            DbAccess db = new DbAccess();
			DataSet ds = null;
			try
			{
				// Text runs the report's SQL as written, with the collected parameters bound to
				// its variables.
				int rtc = db.GetDataSetRows(out ds, command, sqlParams, System.Data.CommandType.Text);
				if (rtc != 0)
				{
					throw new DatabaseException(command, rtc);
				}

                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds;
                }
			}
			finally
			{
                if (ds != null)
                {
                    ds.Dispose();
                }
				db.CloseConnection();

			}

			return null;
		}

		/// <summary>
		/// Turns one ReportParameter into a SqlParameter. A multi-select parameter becomes a list
		/// parameter through DbUtil.Param, with integer, string or Guid values chosen by type and
		/// Guid for any unlisted type. A single value is converted from its text by the
		/// TypeDescriptor converter of the type's SystemType, e.g. "42" to an int for Integer.
		/// Null, empty or DBNull text gives a nullable parameter holding DBNull.
		/// </summary>
		private static SqlParameter GetSqlParameter(ReportParameter parameter)
		{
            int length = (int)parameter.Type.GetLength();
			SqlDbType dbType = parameter.Type.GetDBType();
			SqlParameter sqlParameter;
			if (parameter.AllowMultiSelect)
			{
			    switch (parameter.Type.Type)
			    {
			        case ParameterType.IntegerDDL:
			        case ParameterType.TargetGroup:
                    case ParameterType.Integer:
                    case ParameterType.User:
			            sqlParameter = DbUtil.Param(parameter.QueryParameterName, parameter.ValuesInt);
			            break;
                    case ParameterType.String:
                    case ParameterType.StringDDL:
                    case ParameterType.OrgUnitTg:
                        sqlParameter = DbUtil.Param(parameter.QueryParameterName, parameter.Values);
                        break;
                    case ParameterType.GuidDDL:
                    case ParameterType.Mandator:
                    case ParameterType.EduOffer:
                    case ParameterType.Module:
                    case ParameterType.Theme:
                    case ParameterType.Test:
                    case ParameterType.Training:
                    case ParameterType.OrgUnit:
                    default:
			            sqlParameter = DbUtil.Param(parameter.QueryParameterName, parameter.ValuesGuid);
			            break;
			}
            }
            else if (parameter.Value != null && !parameter.Value.Equals(string.Empty) && !parameter.Value.Equals(DBNull.Value.ToString()))
            {
                sqlParameter = new SqlParameter(parameter.QueryParameterName, dbType)
                {
                    Value = TypeDescriptor.GetConverter(parameter.Type.SystemType).ConvertFrom(parameter.Value)
                };
            }
            else
            {
                sqlParameter = new SqlParameter(parameter.QueryParameterName, dbType)
                {                     
                    IsNullable = true,
                    SqlValue = DBNull.Value
                };
            }
			return sqlParameter;
		}

        /// <summary>
        /// Expands a DateRange into start and end DateTime parameters named by
        /// QueryParameterNameRangeStart and QueryParameterNameRangeEnd. The value has the form
        /// "start|end", and an empty side becomes DBNull, so "|end" sets only the end bound. A
        /// missing value sends both as DBNull. When the method returns it has added exactly two
        /// parameters, which ExecuteCommand relies on when it reads indexes 0 and 1.
        /// </summary>
        private static List<SqlParameter> GetSqlParameterDateRange(ReportParameter parameter)
        {
            List<SqlParameter> sqlParamRange = new List<SqlParameter>();
            int length = (int) parameter.Type.GetLength();
            SqlDbType dbType = SqlDbType.DateTime;
            string[] parameterName = new string[2];
            parameterName[0] = parameter.QueryParameterNameRangeStart;
            parameterName[1] = parameter.QueryParameterNameRangeEnd;
            if (parameter.Value != null && !parameter.Value.Equals(string.Empty) && !parameter.Value.Equals(DBNull.Value.ToString()))
            {
                // Splitting on '|' puts the start text at index 0 and the end text at index 1.
                string[] paramValues = parameter.Value.Split('|');

                for (int i = 0; i < 2; i++)
                {
                    if (!string.IsNullOrEmpty(paramValues[i]) && !parameter.Value.Equals(string.Empty))
                    {
                        SqlParameter sqlParam = new SqlParameter(parameterName[i], dbType);
                        // The text is given to SqlClient unchanged and converted to DateTime when
                        // the command runs.
                        sqlParam.Value = paramValues[i];
                        sqlParamRange.Add(sqlParam);
                    }
                    else
                    {
                        SqlParameter sqlParam = new SqlParameter(parameterName[i], dbType);
                        sqlParam.IsNullable = true;
                        sqlParam.Value = DBNull.Value;
                        sqlParamRange.Add(sqlParam);
                    }
                }
            }
            else
            {
                SqlParameter sqlParam = new SqlParameter(parameterName[0], dbType);
                sqlParam.IsNullable = true;
                sqlParam.Value = DBNull.Value;
                sqlParamRange.Add(sqlParam);
                sqlParam = null;
                sqlParam = new SqlParameter(parameterName[1], dbType);
                sqlParam.IsNullable = true;
                sqlParam.Value = DBNull.Value;
                sqlParamRange.Add(sqlParam);
            }

            return sqlParamRange;

        }            

        private static List<SqlParameter> GetSqlParameterOrgUnitTg(ReportParameter parameter)
        {
            var paramList = new List<SqlParameter>();

            string[] parameterNames = parameter.QueryParameterName.Split(',');
            paramList.Add(DbUtil.Param(parameterNames[0], parameter.Values.Where(ou => ou.StartsWith("O|")).Select(ou => new Guid(ou.Substring(2))).ToList()));
            paramList.Add(DbUtil.Param(parameterNames[1], parameter.Values.Where(tg => tg.StartsWith("T|")).Select(tg => CommonHelper.GetInt(tg.Substring(2), 0)).ToList()));
            return paramList;
        }
          
        public static DataSet ExecuteCommandOLD(Guid mandator_id, AppUser user, string command, IList<ReportParameter> parameters)
        {
			List<SqlParameter> sqlParams = new List<SqlParameter>();

			// add parameters from list
			foreach (ReportParameter parameter in parameters)
			{
                if (parameter.Type.Type == ParameterType.DateRange)
                {
                    List<SqlParameter> dateRangeParameters = GetSqlParameterDateRange(parameter);
                    sqlParams.Add(dateRangeParameters[0]);
                    sqlParams.Add(dateRangeParameters[1]);
                }
                else if (parameter.Type.Type == ParameterType.OrgUnitTg)
                {
                    List<SqlParameter> orgUnitTgParameter = GetSqlParameterOrgUnitTg(parameter);
                    sqlParams.AddRange(orgUnitTgParameter);
                }
                else
                {
				    sqlParams.Add(GetSqlParameter(parameter));
                }
			}
			
            // add global values (e.g. @current_user_id) needed as parameters for this query
			// 1. Mandator
			if (command.Contains("@current_mandator_id"))
			{
				ReportParameter mandator = new ReportParameter("@current_mandator_id", null, ParameterType.Mandator);
				mandator.Value = mandator_id.ToString();
				sqlParams.Add(GetSqlParameter(mandator));
			}

			// 2. Username
			if (command.Contains("@current_user_id"))
			{
				ReportParameter currentUser = new ReportParameter("@current_user_id", null, ParameterType.User);
				if (user == null)
				{
					throw new ArgumentNullException(string.Format("Statement {0} has parameter @current_user_id, but user is null!", command));
				}
				currentUser.Value = user.UserId.ToString();
				sqlParams.Add(GetSqlParameter(currentUser));
			}

            DbAccess db = new DbAccess();
            DataSet ds = null;
            try
            {
				int rtc = db.GetDataSetRows(out ds, command, sqlParams);
                if (rtc != 0)
                {
					throw new DatabaseException(command, rtc);
                }

                if (ds != null && ds.Tables.Count > 0)
                {
					return ds;
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
				db.CloseConnection();
			}

            return null;
        }

        /// <summary>
        /// Returns the report categories as the first result table, or null when no table comes
        /// back.
        /// </summary>
        public static DataTable GetCategories()
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            DataSet ds = null;
            try
            {
                ds = db.GetDataSetRows("sp_GetReportCategories", sqlParams);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Returns the mandators listed by sp_GetReportSpecificMandators as the first table, or
        /// null when there is none.
        /// </summary>
        public static DataTable GetSpecificMandators()
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            DataSet ds = null;
            try
            {
                ds = db.GetDataSetRows("sp_GetReportSpecificMandators", sqlParams);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                db.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Returns the import file names known to sp_GetImportFiles as the first table, or null
        /// when there is none.
        /// </summary>
        public static DataTable GetImportFiles()
        {
            DbAccess db = new DbAccess();
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            DataSet ds = null;
            try
            {
                ds = db.GetDataSetRows("sp_GetImportFiles", sqlParams);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return ds.Tables[0];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }

                db.CloseConnection();
            }

            return null;
        }
		#endregion Execution

        /// <summary>
        /// Column-name constants for reading report rows by name; several match names this class
        /// reads directly, such as mandator_id and codekey.
        /// </summary>
        public static class Columns
        {
            public static readonly String Id = "id";
            public static readonly String ReportId = "report_id";
            public static readonly String Category = "category";
            public static readonly String CategorySort = "categorySort";
            public static readonly String MandatorId = "mandator_id";
            public static readonly String CodeKey = "codekey"; 
            public static readonly String Name = "name";
            public static readonly String Description = "description";
            public static readonly String Parameters = "parameters";
            public static readonly String FormatId = "format_id";
            public static readonly String ExportHandler = "exportHandler";
            public static readonly String AdminControl = "adminControl";
            public static readonly String CommandTypeId = "commandType_id";
            public static readonly String ExtraParams = "extraParams";
            public static readonly String Command = "command";
            public static readonly String ExportMultipleTablesToSheets = "exportMultipleTablesToSheets";
            public static readonly String DatesWithTime = "datesWithTime";
            public static readonly String CategoryId = "category_id";
            public static readonly String IsStandard = "isStandard";
            public static readonly String IsUsedByMenu = "isUsedByMenu";
            public static readonly String MandatorMode = "mandatorMode";
            public static readonly String MandatorName = "mandatorName";
            public static readonly String Created = "created";
            public static readonly String CreatedBy = "createdBy";
            public static readonly String CreatedByUserId = "createdBy_user_id";
            public static readonly String Modified = "modified";
            public static readonly String ModifiedBy = "modifiedBy";
            public static readonly String ModifiedByUserId = "modifiedBy_user_id";
            public static readonly String Imported = "imported";
            public static readonly String ImportedBy = "importedBy";
            public static readonly String ImportedByUserId = "importedBy_user_id";
            public static readonly String ChangedSinceImport = "changedSinceImport";
            public static readonly String ImportedFromFileName = "importedFromFileName";
        }

        #region enumerations
        public enum ParameterTypeCommandType
        {
            None = 0,
            SqlQuery = 1,
            Report = 2
        }

        /// <summary>
        /// Parameter data types. For multi-select, GetSqlParameter groups them into integer, string
        /// and Guid lists, while DateRange and OrgUnitTg get their own expansion in ExecuteCommand.
        /// UpdateReportParameterType and AssignParameter send the member name, so renaming a member
        /// changes the text they send.
        /// </summary>
        public enum ParameterType
        {
            String = 0
            , Integer = 1
            , Float = 2
            , Date = 3
            , Guid = 4
            , StringDDL = 5
            , IntegerDDL = 6
            , GuidDDL = 7
            , DateRange = 8
            , TargetGroup = 9
            , Mandator = 10
            , User = 11
            , EduOffer = 12
            , Module = 13
            , Theme = 14
            , Test = 15
            , Training = 16
            , OrgUnit = 17
            , OrgUnitTg = 18
        }

            /// <summary>
            /// The create and change paths send this as its integer, and GetReportFormatList casts
            /// format_id back to it, so the numbers must stay as they are.
            /// </summary>
            public enum ResultFormat
            {
                Undefined = 0,
                NoResult = 1,
                TableResult = 2,
                KeyValueResult = 3
            }

            /// <summary>
            /// ParseMandatorMode maps null or empty text to OnlyOwner; the values run from -1 to 1.
            /// </summary>
            public enum MandatorMode
            {
                ExcludeMandators = -1
                , OnlyOwner = 0
                , IncludeMandators = 1
            }

            /// <summary>
            /// Defines the type of dat in Command field
            /// </summary>
            public enum CommandType
            {
                /// <summary>
                /// common SQL query/command
                /// </summary>
                SqlCommandOrQuery = 0,
                /// <summary>
                /// dynamically instantiated class which gets parameters from request and returns a KeyValuePair&lt;String, Object&gt; which can be rendered
                /// </summary>
                ExportHandler = 1,
                /// <summary>
                /// user control with 2 public properties: Parameters as a list of ReportParameters and ParameterValues a string array, 2nd for sending params
                /// </summary>
                AdminControl = 2                
            }
        #endregion enumerations
	}
}
