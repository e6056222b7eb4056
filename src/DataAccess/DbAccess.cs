/*
 * Wraps one SQL Server connection, an optional caller-owned transaction and the most recent
 * command, so callers can run text statements or stored procedures and get back a row count, an
 * open reader, a filled DataSet, a scalar or a procedure return value. Every execution method
 * first calls CheckConnection, which creates the connection from configuration when none was
 * supplied and opens it if needed. When configuration enables it, a StateChange handler sends a
 * fixed batch of SET options each time the connection goes from Closed to Open. The DataSet
 * methods keep their adapter in _dataAdapter, so GetOutParam can read parameter values after the
 * call. Parameters are logged only at debug level or when a SqlException is caught. Dispose and
 * CloseConnection do not close the connection while a transaction is attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELRODOR.Utils;
using System.Text;
using System.Linq;
using log4net;
using Veldabex.ConfigurationSections;

namespace Veldabex.DataAccess
{
    /// <summary>
    /// Exposed to COM. Instances hold connection state between calls, so one instance should serve
    /// one unit of work and then be disposed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DbAccess : IDisposable
    {
        /// <summary>
        /// Shared by all instances. Parameter formatting for debug messages is skipped unless this
        /// logger has debug enabled.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(DbAccess));

        /// <summary>
        /// Passed as the threshold argument to StopWatch.EndTick after every timed statement.
        /// </summary>
        private const long MAX_EXECUTION_TIME = 1900;

        /// <summary>
        /// Either supplied by the caller or created lazily by CheckConnection. Every command built
        /// by this instance runs on it.
        /// </summary>
        private SqlConnection _connection;
        /// <summary>
        /// When non-null, it is attached to every command, and it stops Dispose and CloseConnection
        /// from closing the connection.
        /// </summary>
        private SqlTransaction _transaction;
        /// <summary>
        /// Holds the last command built. The DataSet methods clear its parameters before replacing
        /// it. This detaches the caller's SqlParameter objects so they can be added to a new
        /// command, because a parameter can belong to only one collection at a time.
        /// </summary>
        private SqlCommand _command;
        /// <summary>
        /// Holds the open reader returned by GetDataRows. While it is open, the same connection
        /// cannot run another command unless multiple active result sets are enabled. For that
        /// reason it is closed before a text DataSet fill and by the close methods.
        /// </summary>
        private SqlDataReader _dataRows;
        /// <summary>
        /// Set only by the nullable-result and table-valued-function methods. GetOutParam reads
        /// parameters from its SelectCommand.
        /// </summary>
        private SqlDataAdapter _dataAdapter;
        /// <summary>
        /// Both values come from the Database configuration class when the object is constructed.
        /// The timeout is applied to every command this class creates.
        /// </summary>
        private string _connectionString;
        private int _commandTimeout;

        #region ---------- Constructors ----------

        public DbAccess()
        {
            _connectionString = Database.SqlConnString;
            _commandTimeout = Database.CommandTimeout;
        }

        /// <summary>
        /// Uses an existing connection and transaction. The SET-options handler is hooked only when
        /// configuration enables it and a connection is given. If that connection is already open,
        /// the options are not sent until it closes and opens again. A null connection is created
        /// later by CheckConnection.
        /// </summary>
        public DbAccess(SqlConnection connection, SqlTransaction transaction)
            : this()
        {
            _connection = connection;

            if (VeldabexConfiguration.ServerEnvironment.UseSqlSetOptions.Boolean
                && _connection != null)
            {
                _connection.StateChange += SqlConnection_StateChange;
            }

            _transaction = transaction;
        }
        #endregion

        #region ---------- Public Properties ----------

        /// <summary>
        /// Only checks that configuration produced a non-empty string. It does not test whether the
        /// server can be reached.
        /// </summary>
        public bool HasValidConnectionString
        {
            get { return !string.IsNullOrEmpty(_connectionString); }
        }

        /// <summary>
        /// Zero is accepted and, in ADO.NET, means the command waits without limit. Negative values
        /// throw, and the new value affects only commands built after the change.
        /// </summary>
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set
            {
                if (value < 0)
                {
                    throw new Exception("the command timeout can not be less than zero");
                }
                _commandTimeout = value;
            }
        }

        #endregion

        #region ---------- Public Methods ----------

        /// <summary>
        /// Executes the none query.
        /// </summary>
        /// <param name="sSqlStatement">The SQL statement.</param>
        public Int32 ExecuteNonQuery(string sSqlStatement)
        {
            log.DebugFormat("Now executing (ExecuteNonQuery): {0}", sSqlStatement);
            StopWatch sw = new StopWatch();
            // Must run before the command is built, so that _connection is non-null and open.
            CheckConnection();

            Int32 intRowsAffected;

            // The statement is sent as given, with no parameters. Any values must already be
            // embedded in the text.
            _command = new SqlCommand(sSqlStatement, _connection);
            _command.CommandType = CommandType.Text;
            _command.CommandTimeout = _commandTimeout;
            // A command on a connection with a pending local transaction must carry that
            // transaction, otherwise ADO.NET refuses to execute it.
            if (null != _transaction) _command.Transaction = _transaction;

            // Gives the number of rows affected by INSERT, UPDATE or DELETE, and -1 for other
            // statements or when NOCOUNT suppresses the counts.
            intRowsAffected = _command.ExecuteNonQuery();

            // Not inside a finally block, so a failing statement throws before its duration is
            // logged.
            sw.EndTick(log, $"Executing {sSqlStatement} took:", MAX_EXECUTION_TIME);
            return intRowsAffected;
        }

        [Obsolete("Create Stored Procedures instead of mixing SQL code with C#!")]
        public DataSet GetDataSetRows(string sqlStatement)
        {
            log.DebugFormat("Now executing (GetDataSetRows): {0}", sqlStatement);
            StopWatch sw = new StopWatch();
            SqlDataAdapter dataAdapter = new SqlDataAdapter();
            DataSet dataSet = new DataSet();

            CheckConnection();

            _command = new SqlCommand(sqlStatement, _connection);
            _command.CommandType = CommandType.Text;
            _command.CommandTimeout = _commandTimeout;
            if (null != _transaction) _command.Transaction = _transaction;

            dataAdapter.SelectCommand = _command;
            // Closes a reader left open by GetDataRows, which would otherwise block Fill on the
            // same connection.
            if (!(null == _dataRows || _dataRows.IsClosed)) _dataRows.Close();
            // Populate the dataset
            dataAdapter.Fill(dataSet);

            sw.EndTick(log, $"Executing {sqlStatement} took:", MAX_EXECUTION_TIME);
            return dataSet;
        }

        public object GetOutParam(string paramName)
        {
            if (null == _dataAdapter)
                return "";
            else
            {
                object obj = _dataAdapter.SelectCommand.Parameters[paramName];
                if (null == obj)
                    return "";
                else
                    return ((SqlParameter)obj).Value;
            }
        }

        public SqlDataReader GetDataRows(string spName, List<SqlParameter> sqlParameters)
        {
            return GetDataRows(spName, sqlParameters, System.Data.CommandType.StoredProcedure);
        }

        [Obsolete("Create Stored Procedures instead of mixing SQL code with C#!")]
        public SqlDataReader GetDataRows(string text, List<SqlParameter> spParameters, CommandType commandType)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Now executing (GetDataRows): {0} ({1})", text, FormatParameters(spParameters));
            StopWatch sw = new StopWatch();

            CheckConnection();
            _command = new SqlCommand(text, _connection);
            _command.CommandType = commandType;
            _command.CommandTimeout = _commandTimeout;
            if (null != _transaction) _command.Transaction = _transaction;

            // A SqlParameter whose Value is null is not sent to the server, whereas DBNull sends
            // SQL NULL, so nulls are replaced. This changes the caller's parameter objects, which
            // also stay attached to this command.
            foreach (SqlParameter spParameter in spParameters)
                {if (spParameter.Value == null)
                    {spParameter.Value = System.DBNull.Value;}
                    _command.Parameters.Add(spParameter);}

            try
            { _dataRows = _command.ExecuteReader(); }
            catch (SqlException sqlException)
            {
                // Forces parameter formatting so that values appear in the warning even when debug
                // logging is off.
                log.WarnFormat("Executed command '{0}' with parameters\n\r{1}", text, 
                    FormatParameters(Convert(_command.Parameters), true), 
                    sqlException);
                throw sqlException;
            }
            finally
            {
                // Runs on success and on failure, so the duration is logged either way.
                sw.EndTick(log, $"Executing {text} ({FormatParameters(spParameters)}) took:", MAX_EXECUTION_TIME);
            }

            return _dataRows;
        }

        /// <summary>
        /// Runs a stored procedure and discards its result sets. It returns the procedure's return
        /// value, or -1 when that value is null.
        /// </summary>
        public int Execute(string spName, List<SqlParameter> spParameters = null)
        {
            return GetDataSetRows(out DataSet _, spName, spParameters);
        }

        /// <summary>
        /// Same as Execute, but keeps a null return value as null instead of turning it into -1.
        /// </summary>
        public int? ExecuteNullableResult(string spName, List<SqlParameter> spParameters)
        {
            return GetDataSetRowsNullableResult(out DataSet _, spName, spParameters);
        }        

        /// <summary>
        /// Returns only the DataSet and drops the return value.
        /// </summary>
        public DataSet GetDataSetRows(string spName, List<SqlParameter> spParameters)
        {
            GetDataSetRows(out DataSet ds, spName, spParameters);
            return ds;
        }

        public int GetDataSetRows(out DataSet dataSet, string spName, List<SqlParameter> spParameters = null)
        {
            return GetDataSetRows(out dataSet, spName, spParameters, System.Data.CommandType.StoredProcedure);
        }

        /// <summary>
        /// A null parameter list becomes an empty one here, and a null return value becomes -1. The
        /// nullable overloads below need a non-null list.
        /// </summary>
        public int GetDataSetRows(out DataSet dataSet, string text, List<SqlParameter> spParameters, CommandType commandType)
        {
            int? returnValue = GetDataSetRowsNullableResult(out dataSet, text, spParameters ?? new List<SqlParameter>(), commandType);
            return returnValue ?? -1;
        }

        public int? GetDataSetRowsNullableResult(out DataSet dataSet, string spName, List<SqlParameter> spParameters)
        {
            return GetDataSetRowsNullableResult(out dataSet, spName, spParameters, System.Data.CommandType.StoredProcedure);
        }

        public int? GetDataSetRowsNullableResult(out DataSet dataSet, string text, List<SqlParameter> spParameters, CommandType commandType)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Now executing (GetDataSetRowsNullableResult): {0} ({1})", text, FormatParameters(spParameters));
            StopWatch sw = new StopWatch();

            // A name beginning with sp_ or fn_ (after removing "dbo.") always runs as a stored
            // procedure. For example, "dbo.sp_List" passed with CommandType.Text still runs as a
            // procedure.
            if (text.Replace("dbo.", "").StartsWith("sp_") || text.Replace("dbo.", "").StartsWith("fn_"))
                commandType = System.Data.CommandType.StoredProcedure;

            CheckConnection();
            // A new adapter replaces the previous one, so GetOutParam afterwards reflects this
            // call only.
            _dataAdapter = new SqlDataAdapter();
            dataSet = new DataSet();
            // Detaches parameters from the previous command, so the same SqlParameter instances
            // can be passed again on this instance.
            if (_command != null)
            {
                _command.Parameters.Clear();
            }
            _command = new SqlCommand(text, _connection);
            _command.CommandType = commandType;
            _command.CommandTimeout = _commandTimeout;
            if (null != _transaction) _command.Transaction = _transaction;

            foreach (SqlParameter spParameter in spParameters)
            {
                if (spParameter.Value == null)
                { spParameter.Value = System.DBNull.Value; }
                _command.Parameters.Add(spParameter);
            }
            _dataAdapter.SelectCommand = _command;
            // Added after the caller's parameters to capture the procedure's RETURN value, which
            // is read back once Fill completes.
            _dataAdapter.SelectCommand.Parameters.Add("@RV_", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
            try
            {
                // Result sets become tables named ROW, ROW1, ROW2 and so on, in the order the
                // server returns them.
                _dataAdapter.Fill(dataSet, "ROW");
            }
            catch (SqlException sqlException)
            {
                log.WarnFormat("Executed command '{0}' with parameters\n\r{1}", text,
                    FormatParameters(Convert(_command.Parameters), true),
                    sqlException);
                throw;
            }
            finally
            {
                sw.EndTick(log, $"Executing {text} ({FormatParameters(spParameters)}) took:", MAX_EXECUTION_TIME);
            }

            // A DBNull return value maps to null; otherwise the value is unboxed as int.
            return (_dataAdapter.SelectCommand.Parameters["@RV_"].Value == DBNull.Value)
                ? null
                : new int?((int)_dataAdapter.SelectCommand.Parameters["@RV_"].Value);
        }

        public int? GetDataSetRowsForTableValuedFunction(out DataSet dataSet, string functionName, List<SqlParameter> spParameters)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Now executing (GetDataSetRowsForTableValuedFunction): {0} ({1})", functionName, 
                    FormatParameters(spParameters));

            string statementTampleSqlFunction = $"SELECT * FROM {(functionName.Contains("dbo.") ? string.Empty : "dbo.")}{functionName}({string.Join(", ", spParameters.Select(p => p.ParameterName))})";

            StopWatch sw = new StopWatch();

            CheckConnection();
            _dataAdapter = new SqlDataAdapter();
            dataSet = new DataSet();
            if (_command != null)
            {
                _command.Parameters.Clear();
            }
            _command = new SqlCommand(statementTampleSqlFunction, _connection);
            _command.CommandType = CommandType.Text;
            _command.CommandTimeout = _commandTimeout;
            if (null != _transaction) _command.Transaction = _transaction;

            foreach (SqlParameter spParameter in spParameters)
            {
                if (spParameter.Value == null)
                { spParameter.Value = System.DBNull.Value; }
                _command.Parameters.Add(spParameter);
            }
            _dataAdapter.SelectCommand = _command;
            _dataAdapter.SelectCommand.Parameters.Add("@RV_", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
            try
            {
                _dataAdapter.Fill(dataSet, "ROW");
            }
            catch (SqlException)
            {
                // Logs at error level and without the exception object, then rethrows the original
                // exception.
                log.ErrorFormat("Executed command '{0}' with parameters\r\n{1}", functionName,
                    FormatParameters(Convert(_command.Parameters), true));
                throw;
            }
            finally
            {
                sw.EndTick(log, $"Executing {functionName} ({FormatParameters(spParameters)}) took:", MAX_EXECUTION_TIME);
            }

            return (_dataAdapter.SelectCommand.Parameters["@RV_"].Value == DBNull.Value)
                ? null
                : new int?((int)_dataAdapter.SelectCommand.Parameters["@RV_"].Value);
        }

        public object ExecuteScalar(string storedProc, List<SqlParameter> sqlParameters)
        {
            return ExecuteScalar(storedProc, sqlParameters, System.Data.CommandType.StoredProcedure);
        }

        [Obsolete("Create Stored Procedures instead of mixing SQL code with C#!")]
        public object ExecuteScalar(string text, List<SqlParameter> spParameters, CommandType commandType)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Now executing (ExecuteScalar): {0} ({1})", text, FormatParameters(spParameters));
            StopWatch sw = new StopWatch();

            object returnValue;
            CheckConnection();

            _command = new SqlCommand(text, _connection);
            _command.CommandType = commandType;
            _command.CommandTimeout = _commandTimeout;
            if (null != _transaction) _command.Transaction = _transaction;

            _command.Parameters.Add("@RV_", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;

            foreach (SqlParameter param in spParameters)
            {
                if (param.Value == null)
                { param.Value = System.DBNull.Value; }
                _command.Parameters.Add(param);
            }
            
            try
            {
                returnValue = _command.ExecuteScalar();
            }
            catch (SqlException e)
            {
                log.WarnFormat("Executed command '{0}' with parameters\n\r{1}", text,
                    FormatParameters(Convert(_command.Parameters), true),
                    e);
                throw e;
            }
            finally
            {
                // The command is disposed after every scalar call, whether it succeeded or failed.
                // _command still points to it until the next call replaces it.
                _command.Dispose();

                sw.EndTick(log, $"Executing {text} ({FormatParameters(spParameters)}) took:", MAX_EXECUTION_TIME);
            }

            return returnValue;
        }

        // SCALAR FUNCTION
        public object ExecuteScalarFunction(string functionNameWithSchemaPrefix, List<SqlParameter> sqlParameters)
        {
            // Builds "SELECT schema.fn(@a, @b);" from the parameter names in list order and runs
            // it as text. SQL Server needs a schema-qualified name to call a scalar function, so
            // the prefix must be included in functionNameWithSchemaPrefix.
            string sqlParametersPart = string.Join(", ", sqlParameters.Select(sp => sp.ParameterName));            
            string statement = $"SELECT {functionNameWithSchemaPrefix}({sqlParametersPart});";
            
            return ExecuteScalar(statement, sqlParameters, System.Data.CommandType.Text);
        }

        #endregion

        #region ---------- Private Methods ----------
        /// <summary>
        /// Every execution method calls this first. It makes the connection non-null and open, and
        /// reopens one that was closed by CloseConnection.
        /// </summary>
        private void CheckConnection()
        {
            if (_connection == null)
            {
                // With an empty connection string, Open fails here. HasValidConnectionString lets
                // callers check for that beforehand.
                _connection = new SqlConnection(_connectionString);
                // sql options moeten ook gezet worden als de verbinding niet bestaat.
                if (VeldabexConfiguration.ServerEnvironment.UseSqlSetOptions.Boolean)
                {
                    _connection.StateChange += SqlConnection_StateChange;
                }
            }
            // Opening fires StateChange from Closed to Open. When the handler is hooked, the SET
            // options therefore run inside this call, and their errors surface from Open.
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }
        }

        /// <summary>
        /// Static handler shared by every connection this class hooks. It runs only on the
        /// Closed-to-Open transition and sends the whole options batch as one text command on the
        /// opening connection, before any transaction exists on it.
        /// </summary>
        public static void SqlConnection_StateChange(object sender, StateChangeEventArgs args)
        {
            if (args.OriginalState == System.Data.ConnectionState.Closed && args.CurrentState == System.Data.ConnectionState.Open)
            {
                using (SqlCommand cmd = ((SqlConnection)sender).CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlOptions.Value;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Een beginset van SQL server opties
        /// Deze worden bij openen verbinding altijd geset om gedrag voorspelbaar te houden 
        /// </summary>
        public static Lazy<string> SqlOptions = new Lazy<string>(SetSQLOptions);

        /// <summary>
        /// Deze statement wordt meerdere keren per seconde gebruikt; de Lazy zorgt ervoor dat hij maar 1x opgebouwd wordt
        /// </summary>
        static string SetSQLOptions()
        {
            // in this dict key is the option and value it's setting
            Dictionary<string, string> sSQLServerOptions = new Dictionary<string, string>
            {
                { "ANSI_NULLS",             "ON" },
                { "ANSI_PADDING",           "ON" },
                { "ANSI_WARNINGS",          "ON" },
                { "ARITHABORT",             "ON" },
                { "CONCAT_NULL_YIELDS_NULL","ON" },
                { "NUMERIC_ROUNDABORT",     "OFF"},
                { "QUOTED_IDENTIFIER",      "ON" },
            };

            // Produces one line per option, for example "SET ANSI_NULLS ON;". Through the Lazy
            // field the text is built once, on first use, and then reused for every connection
            // that opens.
            StringBuilder optionStatements = new StringBuilder(200);

            // Gaan de array doorloppen
            foreach (var sSQLServerOption in sSQLServerOptions)
            {
                optionStatements.AppendLine(string.Format("SET {0} {1};", sSQLServerOption.Key, sSQLServerOption.Value));
            }
            return optionStatements.ToString();
        }

        #endregion

        #region ---------- Dispose and Close methods ----------
        /// <summary>
        /// Always closes the reader. The connection is closed and disposed only when no transaction
        /// is attached and it is currently open. A connection used with a transaction is left for
        /// the transaction's user to close.
        /// </summary>
        public void Dispose()
        {
            CloseDataReader();

            if ((null == _transaction) && (!(null == _connection)) && (_connection.State == ConnectionState.Open))
            {
                _connection.Close();
                _connection.Dispose();
            }
        }

        /// <summary>
        /// Closes without disposing, so a later call on this instance can reopen the same
        /// connection through CheckConnection. It does nothing to the connection while a
        /// transaction is attached.
        /// </summary>
        public void CloseConnection()
        {
            CloseDataReader();

            if (_transaction == null)
                if (!(null == _connection) && (_connection.State == ConnectionState.Open))
                    _connection.Close();
        }

        /// <summary>
        /// Does nothing when there is no reader or it is already closed, so repeated calls are
        /// harmless.
        /// </summary>
        public void CloseDataReader()
        {
            if (!(null == _dataRows || _dataRows.IsClosed)) _dataRows.Close();
        }
        #endregion

        #region ---------- Logging helpers ----------

        /// <summary>
        /// Copies the command's parameters into a list for logging. As a side effect it also
        /// replaces null values with DBNull on those parameters.
        /// </summary>
        private static List<SqlParameter> Convert(SqlParameterCollection commandParameter)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (null != commandParameter && 0 != commandParameter.Count)
                foreach (SqlParameter spParameter in commandParameter)
                {
                    if (spParameter.Value == null)
                    { spParameter.Value = System.DBNull.Value; }
                    list.Add(spParameter);
                }
            return list;
        }

        /// <summary>
        /// Without force, the result is an empty string unless debug logging is on.
        /// </summary>
        private string FormatParameters(List<SqlParameter> parameters)
        {
            return FormatParameters(parameters, false);
        }

        /// <summary>
        /// Produces a header line of column names joined by " | ", followed by one line per row in
        /// the same column order.
        /// </summary>
        public static string FormatTable(DataTable table)
        {
            StringBuilder sb = new StringBuilder();
            List<string> columns = new List<string>();
            foreach (DataColumn c in table.Columns)
            { columns.Add(c.ColumnName); }
            sb.AppendLine(string.Join(" | ", columns.ToArray()));

            foreach(DataRow row in table.Rows)
            { sb.AppendLine(FormatDataRow(row, false)); }
            
            return sb.ToString();
        }

        /// <summary>
        /// For columns Id and Name, with field names the result is "Id: 5 | Name: x"; without them
        /// it is "5 | x". DBNull cells print as empty text.
        /// </summary>
        public static string FormatDataRow(DataRow row, bool withFieldNames)
        {
            List<string> vals = new List<string>();
            foreach(DataColumn c in row.Table.Columns)
            {
                if(withFieldNames)
                { vals.Add(string.Format("{0}: {1}", c.ColumnName, row[c])); }
                else
                { vals.Add(string.Format("{0}", row[c])); }
            }
            return string.Join(" | ", vals.ToArray());
        }

        public static string FormatParameters(List<SqlParameter> parameters, bool force)
        {
            List<string> formattedParameters = new List<string>(parameters.Count);
            if (log.IsDebugEnabled || force)
                foreach (SqlParameter parameter in parameters)
                {
                    formattedParameters.Add(string.Format("{0}={1}", parameter.ParameterName, FormatValue(parameter.Value)));
                }

            return string.Join(", ", formattedParameters.ToArray());
        }

        /// <summary>
        /// DBNull is not null, so it falls through to ToString and shows as empty text rather than
        /// NULL. Doubles are cut to five decimals: 3.14159265 becomes "3.14159". Dates are shown to
        /// the minute, and strings and Guids are quoted.
        /// </summary>
        private static string FormatValue(object value)
        {
            string formattedValue = null;
            if (value == null)
            {
                formattedValue = "NULL";
            }
            else if (value is int || value is long)
            {
                formattedValue = string.Format("{0}", value);
            }
            else if (value is float || value is double)
            {
                formattedValue = string.Format("{0:0.#####}", value);
            }
            else if (value is Guid || value is string)
            {
                formattedValue = string.Format("'{0}'", value);
            }
            else if (value is DateTime)
            {
                formattedValue = string.Format("'{0:yyyy-MM-ddTHH:mm}'", value);
            }
            else if (value is System.Data.DataTable)
            {
                // A table-valued parameter is dumped as its column names followed by one line per
                // row, with values joined by "; ".
                try
                {
                    // Logging kan soms exceptions opleveren.
                    var t = value as System.Data.DataTable;
                    var cols = (value as System.Data.DataTable).Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName);
                    formattedValue = $"DataTable Columns: {string.Join(", ", cols)} " + "\n";
                    foreach (var dataRow in t.AsEnumerable())
                    { formattedValue += $"{string.Join("; ", dataRow.ItemArray.Select(val => val.ToString()))}" + "\n"; }
                }
                catch(Exception e)
                {
                    formattedValue = "Exception trying to dump Datatable value " + e.ToString();
                }
            }
            else
            {
                formattedValue = value.ToString();
            }
            return formattedValue;
        }

        #endregion
    }
}
