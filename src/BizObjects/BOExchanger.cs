/*
 * Stores and reads how exchangers are attached to qualifications, builds a per-mandator table of
 * exchangers for display, pages through exchanger action logs, writes log entries, and reads or
 * sets a running state. Each database method builds a SqlParameter list, opens its own DbAccess,
 * calls one stored procedure and closes the connection in a finally block. The Guid overload of
 * GetExchangers loads the stored activation flags into a dictionary and hands them to the
 * dictionary overload. That overload first builds one row per in-memory exchanger of the mandator
 * and then overlays those flags. Five methods log failures and return a default;
 * AssignQualification rethrows after logging, and GetExchangersLog has no catch, so its exceptions
 * reach the caller.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using Veldabex.BizObjects.Model.Exchangers;
using Veldabex.DataAccess;
using static Veldabex.BizObjects.BOQualifications;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Exposes the class to COM callers; all members are static, so callers use it without holding
    /// instance state.
    /// </summary>
    [ComVisible(true)]
    public class BOExchanger
    {
        /// <summary>
        /// One logger shared by every static method; failures are logged at warning level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOExchanger));

        #region data loading functions

        /// <summary>
        /// Method to add a Exchanger quilification entry
        /// </summary>
        /// <param name="qualificationId">Qualification identification reference</param>
        /// <param name="exchangerCodeKey">Codekey of the exchanger to use</param>
        /// <param name="newState">New state of the exchanger</param>
        public static void AssignQualification(Guid qualificationId, string exchangerCodeKey, bool newState)
        {
            // Rejects a missing code key before any connection is opened, so no stored procedure
            // call is made for it.
            if (string.IsNullOrEmpty(exchangerCodeKey))
            {
                throw new Exception("Codekey for Exchanger to add to qualification is NULL or EMPTY");
            }

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@qualification_id", qualificationId));
            paramList.Add(new SqlParameter("@codeKey", exchangerCodeKey));
            // The flag is sent as an int, 1 for true and 0 for false.
            paramList.Add(new SqlParameter("@isActive", newState ? 1 : 0));

            DbAccess dbAccess = new DbAccess();
            try
            {
                dbAccess.GetDataSetRows(out var ds, "sp_ExchangerAddQualification", paramList);
            }
            catch (Exception e)
            {
                log.WarnFormat("BOExchanger adding Exchanger {0} to Qualification {1} failed with error {2}", exchangerCodeKey, qualificationId.ToString(), e);
                // Rethrows after logging, so unlike the getters below, a failed assignment reaches
                // the caller; the finally block still closes the connection.
                throw;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Method to retrieve the list of available exchangers for the given qualification
        /// </summary>
        /// <param name="mandant">Mandator object</param>
        /// <param name="qualificationId">Qualification identification reference</param>
        /// <returns>Datatable containing a list of available exchanger</returns>
        public static DataTable GetExchangers(Mandator mandant, Guid qualificationId, QualificationPeriodBeginning? qualificationType = null)
        {
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@mandator_id", mandant.Id),
                new SqlParameter("@qualification_id", qualificationId),
            };



            // Code key to active flag. It stays empty if the query fails, which makes the overload
            // below mark every exchanger inactive.
            Dictionary<string, bool> exchangeActivations = new Dictionary<string, bool>();

            DbAccess dbAccess = new DbAccess();
            try
            {
                // Rows are read only when GetDataSetRows returns 0; any other result leaves the
                // dictionary empty.
                if (dbAccess.GetDataSetRows(out var ds, "sp_ExchangersForQualification", paramList) == 0)
                {
                    foreach (DataRow r in ds.Tables[0].Rows)
                    {
                        // A row is active only when isActive prints as "1". A repeated codeKey
                        // makes Add throw; the catch below logs it and keeps the entries added
                        // before it.
                        exchangeActivations.Add(r["codeKey"].ToString(), r["isActive"].ToString().Equals("1"));
                    }
                }
            }
            catch (Exception e)
            {
                log.WarnFormat("BOExchanger retrieving Exchangers for mandator {0} failed with error {1}", mandant.Name, e);
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            // Runs even after a logged failure, so callers always get a table, never an exception
            // from the query.
            return GetExchangers(mandant, exchangeActivations, qualificationType);
        }

        /// <summary>
        /// Method to retrieve the list of available exchangers for the given qualification
        /// </summary>
        /// <param name="mandant">Mandator object</param>
        /// <param name="exchangeActivations">Dictionary of selected exchangers and its state</param>
        /// <returns>Datatable containing a list of available exchanger</returns>
        public static DataTable GetExchangers(Mandator mandant, Dictionary<string, bool> exchangeActivations, QualificationPeriodBeginning? qualificationType = null)
        {
            // Column set returned to callers. needsFeedback is declared but gets no value in this
            // method.
            DataTable exchangerRows = new DataTable();
            exchangerRows.Columns.Add("title", typeof(string));
            exchangerRows.Columns.Add("description", typeof(string));
            exchangerRows.Columns.Add("codeKey", typeof(string));
            exchangerRows.Columns.Add("isActive", typeof(bool));
            exchangerRows.Columns.Add("needsFeedback", typeof(bool));
            exchangerRows.Columns.Add("downloadAllowed", typeof(bool));
            exchangerRows.Columns.Add("uploadAllowed", typeof(bool));
            exchangerRows.Columns.Add("simulateAllowed", typeof(bool));
            exchangerRows.Columns.Add("historyAllowed", typeof(bool));
            exchangerRows.Columns.Add("isSelectable", typeof(bool));
            exchangerRows.Columns.Add("exchangerType", typeof(string));
            exchangerRows.Columns.Add("ignoreEducationTimeOlderThan", typeof(int));

            foreach (Exchanger exchanger in mandant.ExchangeManager.AvailableExchangers.Values)
            {
                // With no qualification type every available exchanger is listed; with one, only
                // exchangers whose AvailableForQualificationType equals it are listed.
                if ((exchanger.AvailableForQualificationType == qualificationType) || !qualificationType.HasValue)
                {
                    DataRow dr = exchangerRows.NewRow();
                    dr["codeKey"] = exchanger.Codekey;
                    dr["title"] = exchanger.GetTitle(mandant);
                    dr["description"] = exchanger.GetDescription(mandant);
                    // Every row starts inactive and not selectable; the activation loop below can
                    // switch isActive on but never changes isSelectable.
                    dr["isActive"] = false;

                    dr["downloadAllowed"] = exchanger.DownloadAllowed;
                    // Before activation, uploadAllowed mirrors NeedsFeedback and simulateAllowed
                    // mirrors DownloadAllowed.
                    dr["uploadAllowed"] = exchanger.NeedsFeedback;
                    dr["simulateAllowed"] = exchanger.DownloadAllowed;
                    dr["isSelectable"] = false;
                    dr["exchangerType"] = exchanger.ExportType.ToString().ToUpper();
                    dr["historyAllowed"] = true;

                    // The column stays DBNull when the exchanger has no such attribute.
                    if (exchanger.Attributes.ContainsKey("ignoreEducationTimeOlderThan"))
                    {
                        dr["ignoreEducationTimeOlderThan"] = exchanger.Attributes["ignoreEducationTimeOlderThan"];
                    }

                    exchangerRows.Rows.Add(dr);
                }
            }

            // Second pass: stored activations are laid over the rows built above. Keys with no
            // matching row are skipped, including exchangers filtered out by qualification type.
            foreach (var exchanger in exchangeActivations)
            {
                string codeKey = exchanger.Key;
                // The key is embedded in a DataTable filter expression, so single quotes are
                // doubled to keep it one string literal; a key O'K becomes codeKey='O''K'. Only
                // the first match is used.
                DataRow dr = exchangerRows.Select(string.Format("codeKey='{0}'", codeKey.Replace("'", "''"))).FirstOrDefault();
                if (dr != null)
                {
                    bool exchangerState = exchanger.Value;
                    dr["isActive"] = exchangerState;

                    // An inactive exchanger loses download and upload rights. An active one keeps
                    // its own flags; for example, active with DownloadAllowed true and
                    // NeedsFeedback false gives download true and upload false.
                    dr["downloadAllowed"] = exchangerState && mandant.ExchangeManager.AvailableExchangers[codeKey].DownloadAllowed;
                    dr["uploadAllowed"] = exchangerState && mandant.ExchangeManager.AvailableExchangers[codeKey].NeedsFeedback;
                    // Simulation follows the download result just computed for this row.
                    dr["simulateAllowed"] = dr["downloadAllowed"];
                }
            }

            return exchangerRows;
        }
        /// <summary>
        /// Method to retrieve the list of logentries for the given arguments
        /// </summary>
        /// <param name="qualificationId">Qualification identification reference</param>
        /// <param name="exchangerCodeKey">Codekey of the exchanger to use</param>
        /// <param name="sortOrder">Column to sort by</param>
        /// <param name="action">Type of action to filter</param>
        /// <param name="dateStart">Start date to filter</param>
        /// <param name="dateEnd">End date to filter</param>
        /// <param name="cursorPos">Number of records to skip</param>
        /// <param name="maxRecords">Number of records to retrieve</param>
        /// <param name="maxRecordsInDatabase">Output: number of available records in database</param>
        /// <returns>Datatable containing a list of logentries</returns>
        public static DataTable GetExchangersLog(Guid qualificationId, string exchangerCodeKey, string sortOrder, EnumAction? action, DateTime? dateStart, DateTime? dateEnd, int? cursorPos, int? maxRecords, ref int maxRecordsInDatabase)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> paramList = new List<SqlParameter>();


            // Input-output parameter: it carries the caller's value in, and the stored procedure's
            // total record count is read back after the call.
            SqlParameter paramRecordsInDatabase = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            paramRecordsInDatabase.Direction = ParameterDirection.InputOutput;
            paramList.Add(paramRecordsInDatabase);

            paramList.Add(new SqlParameter("@qualification_id", qualificationId));
            paramList.Add(new SqlParameter("@exchangerCodeKey", exchangerCodeKey));

            // Each optional filter is added only when supplied; an omitted parameter is left to
            // the stored procedure.
            if (!string.IsNullOrEmpty(sortOrder))
            {
                paramList.Add(new SqlParameter("@sortOrder", sortOrder));
            }

            if (dateStart.HasValue)
            {
                paramList.Add(new SqlParameter("@fromDate", dateStart));
            }

            if (dateEnd.HasValue)
            {
                paramList.Add(new SqlParameter("@toDate", dateEnd));
            }

            if (action.HasValue)
            {
                paramList.Add(new SqlParameter("@actionType", action.Value));
            }

            // -1 is treated like null for paging, so passing -1 for cursorPos or maxRecords sends
            // no paging parameter.
            if (cursorPos.HasValue && cursorPos != -1)
            {
                paramList.Add(new SqlParameter("@cursorPos", cursorPos));
            }

            if (maxRecords.HasValue && maxRecords != -1)
            {
                paramList.Add(new SqlParameter("@recordsPerPage", maxRecords));
            }

            try
            {
                DataTable retVal = null;
                DataSet dsExchangerLogs = dbAccess.GetDataSetRows("sp_ExchangersActionLogs", paramList);
                // When no table comes back the method returns null and maxRecordsInDatabase keeps
                // the value passed in.
                if (dsExchangerLogs != null && dsExchangerLogs.Tables != null && dsExchangerLogs.Tables.Count > 0)
                {
                    retVal = dsExchangerLogs.Tables[0];
                    // If the returned count does not parse as an int, TryParse sets
                    // maxRecordsInDatabase to 0.
                    int.TryParse(paramRecordsInDatabase.Value.ToString(), out maxRecordsInDatabase);
                }
                return retVal;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Looks up the id linking an exchanger code key to a qualification and returns that row's
        /// title through qualificationName; Guid.Empty means not found or failed.
        /// </summary>
        public static Guid GetExchangerId(Guid qualificationId, string codeKey, out string qualificationName)
        {
            Guid retVal = Guid.Empty;

            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@exchangerCodeKey", codeKey));
            paramList.Add(new SqlParameter("@qualification_id", qualificationId));

            // Assigned before the try so the out parameter has a value on every path, including a
            // caught exception.
            qualificationName = string.Empty;
            DbAccess dbAccess = new DbAccess();
            try
            {
                if (dbAccess.GetDataSetRows(out var ds, "sp_ExchangersGetId", paramList) == 0)
                {
                    // Only an exact single table with a single row counts as found; zero or
                    // several matches return Guid.Empty and an empty name.
                    if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count == 1)
                    {
                        // new Guid throws FormatException if the id text is not a GUID; the catch
                        // logs it and Guid.Empty is returned.
                        retVal = new Guid(ds.Tables[0].Rows[0]["id"].ToString());
                        qualificationName = ds.Tables[0].Rows[0]["title"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                log.WarnFormat("BOExchanger retrieving Exchanger Id for QualificationId {0} and CodeKey {1} failed with error {2}", qualificationId.ToString(), codeKey, e);
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return retVal;
        }

        /// <summary>
        /// Records one exchanger action against an action log entry; the three optional file ids
        /// are sent only when they have values.
        /// </summary>
        public static bool CreateExchangerLogEntry(Guid qualificationExchangerId, Guid actionLogId, Guid? fileId, Guid? logFileId, Guid? errorlogFileId, bool hasErrors)
        {
            bool retVal = false;
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@qualificationExchanger_id", qualificationExchangerId));
            paramList.Add(new SqlParameter("@actionLog_id", actionLogId));

            if (fileId.HasValue)
            {
                paramList.Add(new SqlParameter("@file_id", fileId.Value));
            }

            if (logFileId.HasValue)
            {
                paramList.Add(new SqlParameter("@logFile_id", logFileId.Value));
            }

            if (errorlogFileId.HasValue)
            {
                paramList.Add(new SqlParameter("@errorlogFile_id", errorlogFileId.Value));
            }

            // The error flag is sent as an int, 1 for true and 0 for false.
            paramList.Add(new SqlParameter("@hasErrors", hasErrors ? 1 : 0));

            DbAccess dbAccess = new DbAccess();
            try
            {
                // True only when Execute returns 0; any other result or an exception gives false.
                retVal = dbAccess.Execute("sp_ExchangerAddLogEntry", paramList) == 0;
            }
            catch (Exception e)
            {
                log.WarnFormat("BOExchanger creating LogEntry for QualificationExchanger {0} and ActionLog reference {1} failed with error {2}", qualificationExchangerId.ToString(), actionLogId.ToString(), e);
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the first row's exchangerState prints as "1". No row, an
        /// unexpected table count or an exception all give false.
        /// </summary>
        public static bool GetExchangerState(Guid qualificationExchangerId)
        {
            bool retVal = false;
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@qualificationExchanger_id", qualificationExchangerId));

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet ds = dbAccess.GetDataSetRows("sp_GetExchangerState", paramList);

                // Exactly one table is required, but extra rows are allowed; only the first row is
                // read.
                if (ds != null && ds.Tables.Count == 1 && ds.Tables[0].Rows.Count > 0)
                {
                    retVal = ds.Tables[0].Rows[0]["exchangerState"].ToString() == "1";
                }
            }
            catch (Exception e)
            {
                log.WarnFormat("BOExchanger retrieving state for QualificationExchanger {0} failed with error {1}", qualificationExchangerId.ToString(), e);
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return retVal;
        }

        /// <summary>
        /// Stores the running flag as 1 or 0. Returns true only when Execute returns 0, and false
        /// after a logged exception.
        /// </summary>
        public static bool ChangeExchangerState(Guid qualificationExchangerId, bool running)
        {
            bool retVal = false;
            List<SqlParameter> paramList = new List<SqlParameter>();

            paramList.Add(new SqlParameter("@qualificationExchanger_id", qualificationExchangerId));
            paramList.Add(new SqlParameter("@state", running ? 1 : 0));

            DbAccess dbAccess = new DbAccess();
            try
            {
                retVal = dbAccess.Execute("sp_ChangeExchangerState", paramList) == 0;
            }
            catch (Exception e)
            {
                log.WarnFormat("Error setting status for the Exchanger {0} failed with error {1}", qualificationExchangerId.ToString(), e);
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return retVal;
        }
        #endregion
    }
}
