/*
 * Keeps the SCORM runtime data of one user, course and SCO reference, in one of two modes chosen
 * by ScormSession.UseLoadBalancer. In-process mode registers each instance in a static table
 * guarded by a mutex. Load-balancer mode keeps the session as a row in tblScormSessions and
 * rebuilds an instance from that row on each lookup. Variable definitions and their types are read
 * once from the database into static tables that every instance shares. GetValue and SetValue
 * first refresh the session timestamp; DoFindValue then maps the element name to its table form,
 * checks any array index against the matching _count element and returns a ScormValue. Commit,
 * Finish and Remove hand the session ID to the data source or delete the session.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using Veldabex.Core.Interfaces.Scorm;
using Veldabex.DataAccess;
using Core = Veldabex.Core;

namespace Veldabex.Scorm
{
    /// <summary>
    /// Instances come from the internal constructor when a session starts, or from the private
    /// constructor when GetSessionFromDatabase or GetSessionsFromDatabase rebuilds them from stored
    /// rows and then overwrites their fields.
    /// </summary>
    class ScormData
    {
        /// <summary>
        /// Snapshot of a ScormValue's reference, name, value and session, used for log output;
        /// ToString prints NULL for any missing string so a null is not confused with an empty
        /// value.
        /// </summary>
        public class DebugScormValue
        {
            private string RefId { get; set; }
            private Guid SessionId { get; set; }
            private string Name { get; set; }
            private string Value { get; set; }

            /// <summary>
            /// Reads RefID and SessionID through actualValue.Data, so both actualValue and its Data
            /// object must be non-null.
            /// </summary>
            public DebugScormValue(ScormValue actualValue)
            {
                RefId = actualValue.Data.RefID;
                Name = actualValue.Name;
                Value = actualValue.Value;
                SessionId = actualValue.Data.SessionID;
            }

            public override string ToString()
            {
                return string.Format("RefId: '{0}', Name: '{1}', Value: '{2}', SessionID: '{3}'"
                    , RefId ?? "NULL"
                    , Name ?? "NULL"
                    , Value ?? "NULL"
                    , SessionId);
            }
        }

        private static ILog log = LogManager.GetLogger(typeof (ScormData));
        /// <summary>
        /// A logger with its own name, so the session creation lines and the SetValue lines (which
        /// include the written value) can be routed apart from the main log.
        /// </summary>
        private static ILog bugLog = LogManager.GetLogger("Bug22406.ScormData");

        /// <summary>
        /// Maps session Guid to ScormData. It is touched only in in-process mode, and every access
        /// in this class takes _accessMutex first.
        /// </summary>
        private static Hashtable _sessions = new Hashtable();
        /// <summary>
        /// A Mutex is owned by a thread, so every WaitOne here is matched by a ReleaseMutex on the
        /// same thread in a finally block.
        /// </summary>
        private static System.Threading.Mutex _accessMutex = new System.Threading.Mutex();

        internal static readonly string VERSION = "1.2";
        /// <summary>
        /// Age in hours after which GetSessionsFromDatabase treats a stored session as inactive.
        /// </summary>
        private static readonly long TIMEOUT = 12L;

        /// <summary>
        /// The three static caches are shared by all sessions. _Variables is keyed by the table
        /// form of an element name (for example "cmi.interactions.n.id"), _VariablesById by the
        /// variable's Guid, and _Types by the type Guid string followed by the value-set Guid
        /// string.
        /// </summary>
        private static Hashtable _Variables = null;
        private static Hashtable _VariablesById = null;
        private static Hashtable _Types = null;

        private static object VariableLock = new object();
        /// <summary>
        /// Per-session cache of ScormValue objects keyed by the full element name as the SCO sent
        /// it; it is filled only in in-process mode.
        /// </summary>
        internal Hashtable Values { get { return _values; } }
        private Hashtable _values = new Hashtable();

        /// <summary>
        /// Stays Guid.Empty in load-balancer mode when the user item lock cannot be taken, because
        /// no session row is then created or looked up.
        /// </summary>
        private Guid _guidSessionID = Guid.Empty;
        private Guid _guidCourseID;
        private string _strRefID;
        private int _userId;
        private DateTime _sessionLocalTimestamp;
        private bool _isNewSession;
        /// <summary>
        /// Null means the data source has not been asked yet; after the first read it holds the
        /// answer or false.
        /// </summary>
        private bool? _doPseudonymiseScormData;
        private string _userPseudonym;
        private readonly IScormDataSource _dataSource;

        /// <summary>
        /// Takes the database clock as the starting timestamp, so that time stays consistent across
        /// servers, and binds the database-backed data source that Commit, Finish and the pseudonym
        /// properties use.
        /// </summary>
        private ScormData()
        {
            _sessionLocalTimestamp = Veldabex.DataAccess.Database.GetDatabaseTime();
            _dataSource = new ScormDataSourceDB();
        }

        /// <summary>
        /// In-process mode always starts a fresh session. Load-balancer mode reuses any stored
        /// session for the same user, course and RefID, so _isNewSession tells the two cases apart
        /// in the log line at the end.
        /// </summary>
        internal ScormData(int userId, Guid guidCourseID, string strRefID, IUserItemLockManager userItemLockManager)
            : this()
        {
            _userId = userId;
            _guidCourseID = guidCourseID;
            _strRefID = strRefID;
            if (!ScormSession.UseLoadBalancer)
            {
                try
                {
                    // The Guid and the flag are set before the mutex is taken, so the object is
                    // complete when another thread finds it in _sessions.
                    _guidSessionID = Guid.NewGuid();
                    _isNewSession = true;
                    _accessMutex.WaitOne();
                    _sessions.Add(_guidSessionID, this);
                }
                finally { _accessMutex.ReleaseMutex(); }
            }
            else
            {
                // Tracks whether the lock was really obtained, so the finally block releases only
                // a lock this call holds.
                bool lockAcquired = false;
                try
                {
                    // error correction - if the user clicks the start button again 
                    // before the picture of the AICC window is fully in place, 
                    // we 're ending up without open on data to read and write to 

                    if (userItemLockManager.LockUserItem(userId, 1000, guidCourseID))
                    {
                        lockAcquired = true;
                        // Runs while the lock is held, so two start requests for the same user and
                        // course cannot both miss an existing row and insert two sessions.
                        CreateSessionInDatabase();
                        log.Info(string.Format("Successfully created scorm session {0} in DB.", _guidSessionID));
                    }
                    else
                    { 
                        // Failure to get the lock only logs a warning. The constructor still
                        // returns, with SessionID left as Guid.Empty.
                        log.Warn(string.Format("Failed to acquire lock for user {0} and course {1}", userId, guidCourseID));
                    }
                }
                finally
                {
                    if (lockAcquired)
                    {
                        userItemLockManager.UnlockUserItem(userId, guidCourseID);
                    }
                }
            }

            bugLog.InfoFormat("{0} ScormData: session: '{1}', user: '{2}', theme: '{3}', ref: '{4}'"
                , _isNewSession ? "Created new" : "Continued", _guidSessionID, _userId, _guidCourseID, _strRefID);
        }

        /// <summary>
        /// Called at the start of GetValue, SetValue and InternalCommit. In load-balancer mode the
        /// update throws SCORM error 101 unless exactly one row matches, so these calls fail once
        /// the session row has been deleted.
        /// </summary>
        internal void UpdateTimeStamp()
        {
            _sessionLocalTimestamp = Veldabex.DataAccess.Database.GetDatabaseTime();
            if (ScormSession.UseLoadBalancer)
            {
                UpdateSessionTimestampInDatabase();
            }
        }

        internal Guid SessionID { get { return _guidSessionID; } }
        internal Guid CourseID { get { return _guidCourseID; } }

        /// <summary>
        /// Check if the data stored for this ScormSession should be stored with a pseudonym
        /// rather than in plain text relative to the user.
        /// </summary>
        internal bool DoPseudonymiseScormData
        {
            get
            {
                // A failed lookup is cached as false, so the data source is asked at most once per
                // instance. In load-balancer mode that means once per request, because Get builds
                // a new instance each time.
                if (!_doPseudonymiseScormData.HasValue)
                {
                    var doPseudonymiseScormData = _dataSource.DoPseudonymiseUserData(_guidCourseID);

                    if (doPseudonymiseScormData.Success)
                    {
                        _doPseudonymiseScormData = doPseudonymiseScormData.Value;
                    }
                    else
                    {
                        _doPseudonymiseScormData = false;
                    }
                }

                return _doPseudonymiseScormData.Value;
            }
        }

        internal string UserPseudonym
        {
            get
            {
                // A failed lookup leaves an empty string. Because that is not null, the pseudonym
                // is not requested again for this instance.
                if (_userPseudonym == null)
                {
                    var userPseudonym = _dataSource.GetOrCreatePseudonym(_userId);

                    if (userPseudonym.Success)
                    {
                        _userPseudonym = userPseudonym.Value;
                    }
                    else
                    {
                        _userPseudonym = string.Empty;
                    }
                }

                return _userPseudonym;
            }
        }

        /// <summary>
        /// Better known as "SCO"...
        /// </summary>
        internal string RefID { get { return _strRefID; } }
        internal int UserId { get { return _userId; } }

        /// <summary>
        /// Read path: DoFindValue is called with bIsSet false, so a read-only check applies and an
        /// array index must be below the current count. Lookup errors reach the caller as
        /// ScormException.
        /// </summary>
        internal string GetValue(string strSCORMVar)
        {
            UpdateTimeStamp();
            ScormValue sval = DoFindValue(strSCORMVar);
            return sval.ValueSCO;
        }

        /// <summary>
        /// Write path: DoFindValue with bIsSet true applies the write check and accepts an index
        /// equal to the current count, which is how a SCO appends a new array element.
        /// </summary>
        internal void SetValue(string strSCORMVar, string strValue)
        {
            bugLog.InfoFormat("SCORM SetValue SCORM Session: '{0}', Var: '{1}', Value: '{2}'", _guidSessionID, strSCORMVar, strValue);

            UpdateTimeStamp();
            ScormValue sval = DoFindValue(strSCORMVar, true);

            try
            {
                sval.ValueSCO = strValue;
            }
            catch(ScormException scormException)
            {
                // Only a length overflow (error 405) on a CMIString4096 element gets an extra
                // warning with the supplied length. The bare throw rethrows every case with its
                // original stack.
                if (sval.Variable.Type.Name == "CMIString4096" && scormException.GetSCORMError == 405)
                {
                    log.WarnFormat("SCORM SetValue failed for SCORM Session: '{0}', User ID: '{1}', Var: '{2}'. Variable of type CMI String 4096 length exceeded, supplied value had length of {3}", _guidSessionID, _userId, strSCORMVar, strValue.Length);
                }

                throw;
            }
        }

        /// <summary>
        /// The record time defaults to the database time that UpdateTimeStamp just took. A SCO
        /// timestamp goes through ToLocalTime, which treats an Unspecified kind as UTC, so a SCO
        /// time of 10:00 Unspecified on a UTC+2 server is stored as 12:00.
        /// </summary>
        private Core.Result InternalCommit(StatusChangeReasons createdReason, DateTime? scoTimestamp)
        {
            UpdateTimeStamp();

            DateTime recordTimestamp = _sessionLocalTimestamp;

            if (scoTimestamp != null)
            {
                recordTimestamp = scoTimestamp.Value.ToLocalTime();
            }

            return _dataSource.ScormLmsCommit(createdReason, SessionID, recordTimestamp, false);
        }

        internal Core.Result Commit(StatusChangeReasons createdReason, DateTime? scoTimestamp = null)
        {
            return InternalCommit(createdReason, scoTimestamp);
        }

        /// <summary>
        /// Unlike Commit, this neither refreshes the session timestamp nor converts scoTimestamp;
        /// the value goes to the data source as given.
        /// </summary>
        internal Core.Result Finish(StatusChangeReasons createdReason, DateTime? scoTimestamp = null)
        {
            return _dataSource.ScormLmsFinish(createdReason, SessionID, scoTimestamp);
        }

        internal Hashtable Variables
        {
            get
            {
                // Double-checked lock: DoInitVariables assigns both tables only after every row
                // has loaded, so no thread sees a half-filled table. Whichever property is read
                // first loads both tables.
                if (_Variables == null)
                {
                    lock (VariableLock)
                    {
                        if (_Variables == null)
                        {
                            DoInitVariables();
                        }
                    }
                }
                return _Variables;
            }
        }

        internal Hashtable VariablesById
        {
            get
            {
                if (_VariablesById == null)
                {
                    lock (VariableLock)
                    {
                        if (_VariablesById == null)
                        {
                            DoInitVariables();
                        }
                    }
                }
                return _VariablesById;
            }
        }

        protected Hashtable Types
        {
            get
            {
                // Created without a lock. DoGetType is its only user, and it runs only inside
                // DoInitVariables, which holds VariableLock.
                if (_Types == null)
                {
                    _Types = new Hashtable();
                }
                return _Types;
            }
        }

        /// <summary>
        /// Takes the cached or stored value first. Otherwise it maps the name to its table form,
        /// looks up the definition and, for array elements, checks access and indices before
        /// creating the ScormValue. An unknown name gives error 202 for a _children element, 203
        /// for a _count element and 201 otherwise.
        /// </summary>
        internal ScormValue DoFindValue(string strSCORMVar, bool bIsSet)
        {
            ScormValue data = null;

            if (!ScormSession.UseLoadBalancer)
            {
                data = (ScormValue)_values[strSCORMVar];
            }
            else
            {
                // In load-balancer mode every lookup goes to ScormValue.Get, because the local
                // _values cache is per instance and instances are rebuilt on each request.
                data = ScormValue.Get(this, strSCORMVar);
            }

            if (data == null)
            {
                string strDBSCORMVar = string.Empty;

                DoParseVariableName(strSCORMVar, out strDBSCORMVar);

                ScormVariable var = (ScormVariable)Variables[strDBSCORMVar];

                if (var == null)
                {
                    if (strDBSCORMVar.EndsWith("_children")) throw ScormError.MakeException(202);
                    if (strDBSCORMVar.EndsWith("_count")) throw ScormError.MakeException(203);
                    throw ScormError.MakeException(201);
                }

                // Only array elements are access-checked and index-checked here; elements with
                // Array 0 go straight to ScormValue.Create.
                if (var.Array != 0)
                {
                    if (bIsSet)
                    {
                        var.ValidateWrite();
                    }
                    else
                    {
                        var.ValidateRead();
                    }

                    // Keyword elements and writes may use an index equal to the count. With a
                    // count of 2, reading "cmi.interactions.2.id" fails with 201, while writing it
                    // is allowed.
                    DoValidateIndex(strSCORMVar, var.IsKeyWord || bIsSet);
                }

                data = ScormValue.Create(this, var, strSCORMVar);

                // We leave it to the ScormValue to keep track of all values in the database, so
                // we don't need to keep the local copy for longer
                if (!ScormSession.UseLoadBalancer)
                { 
                    // This is reached only when the cache had no entry for this name, so Add does
                    // not meet a duplicate key from the lookup above.
                    _values.Add(strSCORMVar, data);
                }
            }

            return data;
        }

        internal ScormValue DoFindValue(string strSCORMVar)
        {
            return DoFindValue(strSCORMVar, false);
        }

        /// <summary>
        /// Walks the name segment by segment: a numeric segment becomes "n.", any other middle
        /// segment is kept with its dot. "cmi.interactions.0.id" builds "cmi.",
        /// "cmi.interactions.", "cmi.interactions.n.", then "cmi.interactions.n.id".
        /// </summary>
        private void DoParseVariableName(string strSCORMVar, out string strDBSCORMVar)
        {
            int oldIndex, curIndex = 0;
            strDBSCORMVar = string.Empty;

            do
            {
                oldIndex = curIndex;
                // The count Length - curIndex makes each search run to the end of the string; -1
                // means the last segment has been reached.
                curIndex = strSCORMVar.IndexOf(".", curIndex, strSCORMVar.Length - curIndex);

                if (-1 == curIndex)
                {
                    string strTempVal = strSCORMVar.Substring(oldIndex, strSCORMVar.Length - oldIndex);

                    // A final segment that ScormType counts as a parameter is dropped together
                    // with the preceding dot, so "a.b.X" maps to "a.b". A name whose result would
                    // be a single character or less maps to an empty string.
                    if (ScormType.IsParameter(strTempVal))
                    {
                        if (strDBSCORMVar.Length > 1)
                        {
                            strDBSCORMVar = strDBSCORMVar.Substring(0, strDBSCORMVar.Length - 1);
                        }
                        else
                        {
                            strDBSCORMVar = "";
                        }
                    }
                    else
                    {
                        strDBSCORMVar += strTempVal;
                    }
                }
                else
                {
                    string strTempVal = strSCORMVar.Substring(oldIndex, curIndex - oldIndex);

                    if (ScormType.IsNumber(strTempVal))
                    {
                        strDBSCORMVar += "n" + ".";
                    }
                    else
                    {
                        strDBSCORMVar = strDBSCORMVar + strTempVal + ".";
                    }

                    curIndex++;
                }
            }
            while (-1 != curIndex);
        }

        /// <summary>
        /// Checks every numeric segment except the last against the _count element of the prefix
        /// before it. The prefix keeps the real numbers, so for
        /// "cmi.interactions.1.objectives.0.id" the second check reads
        /// "cmi.interactions.1.objectives._count".
        /// </summary>
        private void DoValidateIndex(string strSCORMVar, bool bIsSetValue)
        {
            int oldIndex, curIndex = 0;
            string strCheckVar = string.Empty;

            do
            {
                oldIndex = curIndex;
                curIndex = strSCORMVar.IndexOf(".", curIndex, strSCORMVar.Length - curIndex);

                if (-1 == curIndex)
                {
                    // The final segment is never checked, because it is the field name and not an
                    // index.
                    break;
                }
                else
                {
                    string strTempVal = strSCORMVar.Substring(oldIndex, curIndex - oldIndex);

                    if (ScormType.IsNumber(strTempVal))
                    {
                        // Goes through DoFindValue, so the _count element is itself resolved and
                        // cached like any other value.
                        ScormValue nCount = DoFindValue(strCheckVar + "_count");
                        // Convert.ToInt32 turns a null count into 0 and throws FormatException on
                        // a non-numeric count. With a count of 3, reads accept indices 0 to 2 and
                        // writes accept 0 to 3.
                        int nMax = (bIsSetValue) ? Convert.ToInt32(nCount.Value) + 1 : Convert.ToInt32(nCount.Value);

                        if (Convert.ToInt32(strTempVal) >= nMax)
                        {
                            throw ScormError.MakeException(201);
                        }
                    }

                    strCheckVar += strTempVal + ".";
                    curIndex++;
                }
            }
            while (-1 != curIndex);
        }

        /// <summary>
        /// Reads every row of tblSCORMVariable and resolves each type and optional initial value
        /// through further queries on separate connections while this reader stays open. A flag
        /// column counts as true only when its byte is exactly 1.
        /// </summary>
        private void DoInitVariables()
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlDataReader reader = null;

            try
            {
                con.Open();

                SqlCommand cmd = new SqlCommand("SELECT * FROM tblSCORMVariable", con);
                cmd.CommandType = CommandType.Text;

                Hashtable tmpHashtable = new Hashtable();
                Hashtable htById = new Hashtable();

                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    ScormType type = DoGetType(reader.GetGuid(reader.GetOrdinal("TypeID")).ToString()
                        , reader.IsDBNull(reader.GetOrdinal("ValueID")) == true ? string.Empty : reader.GetGuid(reader.GetOrdinal("ValueID")).ToString());

                    // A TypeID with no matching tblSCORMDataType row stops the whole load; the
                    // catch below turns it into error 101.
                    if (type == null) throw new Exception("Type not found");
                    
                    ScormVariable var = new ScormVariable(type,
                        reader.GetString(reader.GetOrdinal("Name"))
                        , reader.GetGuid(reader.GetOrdinal("ID"))
                        , reader.GetByte(reader.GetOrdinal("Array"))
                        , 1 == reader.GetByte(reader.GetOrdinal("AllowEmpty")) ? true : false
                        , 1 == reader.GetByte(reader.GetOrdinal("AllowRead")) ? true : false
                        , 1 == reader.GetByte(reader.GetOrdinal("AllowWrite")) ? true : false
                        , 1 == reader.GetByte(reader.GetOrdinal("ScopeIsTheme")) ? true : false
                        , (reader.IsDBNull(reader.GetOrdinal("LOMID")) == true) ? Guid.Empty : reader.GetGuid(reader.GetOrdinal("LOMID"))
                        , reader.IsDBNull(reader.GetOrdinal("ValueInitial")) == true ? null : DoGetData(reader.GetGuid(reader.GetOrdinal("ValueInitial")).ToString()));
                    // A duplicate Name or ID makes Add throw, which also ends as error 101.
                    tmpHashtable.Add(var.Name, var);
                    htById.Add(var.ID, var);
                }

                // Published only after every row succeeded. On any failure both static tables stay
                // null, so the next access tries the load again.
                _Variables = tmpHashtable;
                _VariablesById = htById;
            }
            catch (Exception e)
            {
                // Every load failure, including a missing type or a duplicate key, reaches the
                // caller as SCORM error 101 with the inner message.
                throw ScormError.MakeException(101, "Error while initialiazing variables: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (con != null) con.Close();
            }
        }

        /// <summary>
        /// A null and an empty value-set Guid give the same cache key, so DoGetType(id) and
        /// DoGetType(id, "") share one entry. On a cache hit the method returns before the
        /// connection is opened.
        /// </summary>
        private ScormType DoGetType(string strTypeGuid, string strValueGuid)
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            string strKeyValue = strTypeGuid + ((strValueGuid == null) ? string.Empty : strValueGuid);
            ScormType tmpType = (ScormType)Types[strKeyValue];

            if (tmpType != null)
            {
                return tmpType;
            }

            ArrayList values = null;
            SqlDataReader reader = null;

            try
            {
                con.Open();

                SqlCommand cmd = new SqlCommand("SELECT Type FROM tblSCORMDataType where (@ID = tblSCORMDataType.ID )", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.NVarChar));
                cmd.Parameters["@ID"].Value = (object)strTypeGuid ?? DBNull.Value;

                reader = cmd.ExecuteReader();

                // No row means null is returned and nothing is cached, so the same TypeID is
                // queried again next time; the finally block still closes the reader and
                // connection.
                if (!reader.Read()) return null;

                // The list of allowed values is read only when a value set is named; otherwise
                // ScormType.CreateType receives null.
                if (strValueGuid != null && !strValueGuid.Equals(string.Empty))
                {
                    values = DoGetValues(strValueGuid);
                }

                tmpType = ScormType.CreateType(reader.GetString(reader.GetOrdinal("Type")), values);
                Types.Add(strKeyValue, tmpType);
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while reading SCORM defined types: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (con != null) con.Close();
            }

            return tmpType;
        }

        private ScormType DoGetType(string strTypeGuid)
        {
            return DoGetType(strTypeGuid, null);
        }

        /// <summary>
        /// Returns the Data column of the tblSCORMValue row whose ID matches, or null when no row
        /// exists; DoInitVariables uses it for a variable's initial value.
        /// </summary>
        private string DoGetData(string strValueID)
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            string value = null;

            SqlDataReader reader = null;

            try
            {
                con.Open();

                SqlCommand cmd = new SqlCommand("SELECT Data FROM tblSCORMValue WHERE (@ID = tblSCORMValue.ID )", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.NVarChar));
                cmd.Parameters["@ID"].Value = (object)strValueID ?? DBNull.Value;

                reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    value = reader.GetString(reader.GetOrdinal("Data"));
                }
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while reading SCORM defined values: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (con != null) con.Close();
            }

            return value;
        }

        /// <summary>
        /// Each entry is either a ScormType, when the row has a TypeID, resolved through DoGetType
        /// without a value set, or the literal Data string. The query has no ORDER BY, so the order
        /// is whatever the server returns.
        /// </summary>
        private ArrayList DoGetValues(string strValueGuid)
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            ArrayList values = new ArrayList();

            SqlDataReader reader = null;

            try
            {
                con.Open();

                SqlCommand cmd = new SqlCommand("SELECT ValueID,Data,TypeID FROM tblSCORMValue where (@ValueID = tblSCORMValue.ValueID )", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@ValueID", System.Data.SqlDbType.NVarChar));
                cmd.Parameters["@ValueID"].Value = (object)strValueGuid ?? DBNull.Value;

                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    if (reader.IsDBNull(reader.GetOrdinal("TypeID")) == false)
                    {
                        values.Add(DoGetType(reader.GetGuid(reader.GetOrdinal("TypeID")).ToString()));
                    }
                    else
                    {
                        values.Add(reader.GetString(reader.GetOrdinal("Data")));
                    }
                }

                reader.Close();
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while reading SCORM defined values: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (con != null) con.Close();
            }

            return values;
        }

        /// <summary>
        /// In-process mode returns null for an unknown ID. Load-balancer mode builds a new instance
        /// from the row on each call, so its value cache and lazy pseudonym fields start empty
        /// every time, and it returns null when no row exists.
        /// </summary>
        public static ScormData Get(Guid SessionID)
        {
            if (!ScormSession.UseLoadBalancer)
            {
                ScormData tmpscormData = null;
                try
                {
                    _accessMutex.WaitOne();
                    tmpscormData = (ScormData)_sessions[SessionID];
                }
                finally { _accessMutex.ReleaseMutex(); }
                return tmpscormData;
            }
            else
            {
                ScormData tmpscormData = GetSessionFromDatabase(SessionID);
                return tmpscormData;
            }
        }

        /// <summary>
        /// In-process mode clears the session's values and its registry entry under the mutex, and
        /// does nothing for an ID that is not registered.
        /// </summary>
        public void Remove()
        {
            if (!ScormSession.UseLoadBalancer)
            {
                try
                {
                    _accessMutex.WaitOne();

                    if (_sessions.Contains(SessionID))
                    {
                        ScormValue.RemoveValues(this);
                        _sessions.Remove(SessionID);
                    }
                }
                finally { _accessMutex.ReleaseMutex(); }
            }
            else
            {
                // The database based version only needs to delete the row from the database
                RemoveSessionFromDatabase();
            }
        }

        /// <summary>
        /// Reuses the first stored session for the same user, course and RefID. The query has no
        /// ORDER BY, so with several rows any one may be taken. The early return still closes the
        /// connection in finally.
        /// </summary>
        private void CreateSessionInDatabase()
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;

            try
            {
                con.Open();
                Guid? potentialSessionId = GetSessionId(_userId, _guidCourseID, _strRefID);

                if (potentialSessionId != null)
                {
                    _guidSessionID = potentialSessionId.Value;
                    _isNewSession = false;
                    return;
                }

                _guidSessionID = Guid.NewGuid();
                _isNewSession = true;
                // sessionTimestamp is not supplied, so the column default getdate() from the
                // CheckDatabase schema fills it.
                cmd = new SqlCommand("INSERT INTO tblScormSessions (SessionID, UserID, theme_id, RefID) VALUES (@SessionID, @UserID, @theme_id, @RefID)", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@SessionID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@SessionID"].Value = _guidSessionID;

                cmd.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.Int));
                cmd.Parameters["@UserID"].Value = _userId;

                cmd.Parameters.Add(new SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@theme_id"].Value = _guidCourseID;

                cmd.Parameters.Add(new SqlParameter("@RefID", System.Data.SqlDbType.NVarChar, 128));
                cmd.Parameters["@RefID"].Value = _strRefID;

                // Exactly one inserted row counts as success; anything else ends as error 101
                // through the catch.
                if (cmd.ExecuteNonQuery() != 1) throw new Exception("insert of session data failed");
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while creating scorm session data: " + e.Message);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }
        }

        /// <summary>
        /// Writes the timestamp that UpdateTimeStamp just read from the database; zero or several
        /// matching rows give error 101.
        /// </summary>
        private void UpdateSessionTimestampInDatabase()
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;

            try
            {
                con.Open();
                cmd = new SqlCommand("update tblScormSessions set sessionTimestamp=@SessionTimestamp where SessionID=@SessionID", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@SessionTimestamp", System.Data.SqlDbType.DateTime));
                cmd.Parameters["@SessionTimestamp"].Value = _sessionLocalTimestamp;

                cmd.Parameters.Add(new SqlParameter("@SessionID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@SessionID"].Value = _guidSessionID;

                if (cmd.ExecuteNonQuery() != 1) throw new Exception("update of session data failed");
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while updating scorm session data: " + e.Message);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }
        }

        /// <summary>
        /// Opens its own connection, independent of the one CreateSessionInDatabase has open. It
        /// returns null when no session exists for the triple, and a failure gives error 101.
        /// </summary>
        private static Guid? GetSessionId(int userId, Guid strCourseId, string strRefId)
        {
            Guid? sessionId = null;

            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                con.Open();
                cmd = new SqlCommand("SELECT TOP 1 SessionID FROM tblScormSessions WHERE UserId=@userId AND theme_id=@theme_id AND RefID=@sco", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@userId", System.Data.SqlDbType.Int));
                cmd.Parameters["@userId"].Value = userId;

                cmd.Parameters.Add(new SqlParameter("@theme_id", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@theme_id"].Value = strCourseId;

                cmd.Parameters.Add(new SqlParameter("@sco", System.Data.SqlDbType.NVarChar));
                cmd.Parameters["@sco"].Value = strRefId;

                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    sessionId = (Guid)reader["SessionID"];
                }
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while trying to retrieve an potential SessionID for the User-Theme-SCO: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }
            return sessionId;
        }

        /// <summary>
        /// The private constructor first sets the timestamp to the current database time; it is
        /// then replaced by the stored sessionTimestamp. _isNewSession stays false for rebuilt
        /// sessions.
        /// </summary>
        private static ScormData GetSessionFromDatabase(Guid SessionID)
        {
            ScormData data = null;
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                con.Open();
                cmd = new SqlCommand("select * from tblScormSessions where SessionID=@SessionID", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@SessionID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@SessionID"].Value = SessionID;

                reader = cmd.ExecuteReader();

                if (reader.Read())
                {
                    data = new ScormData();
                    data._guidSessionID = SessionID;
                    data._userId = (int)reader["UserID"];
                    data._guidCourseID = (Guid)reader["theme_id"];
                    data._strRefID = (string)reader["RefID"];
                    data._sessionLocalTimestamp = (DateTime)reader["sessionTimestamp"];
                }
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while reading SCORM defined values: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }

            return data;
        }

        /// <summary>
        /// With onlyInactive set, rows are compared against the server's getdate(): with TIMEOUT 12
        /// and a server time of 14:00, only rows stamped before 02:00 are returned. With no rows
        /// the result is an empty array; on an error nothing is returned and error 101 is thrown.
        /// </summary>
        private static ScormData[] GetSessionsFromDatabase(bool onlyInactive)
        {
            ScormData[] data = new ScormData[0];
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;
            SqlDataReader reader = null;

            try
            {
                con.Open();

                if (onlyInactive)
                    cmd = new SqlCommand(string.Format("select * from tblScormSessions where sessionTimestamp < dateadd(hour, -{0}, getdate())", TIMEOUT), con);
                else
                    cmd = new SqlCommand("select * from tblScormSessions", con);

                cmd.CommandType = CommandType.Text;

                reader = cmd.ExecuteReader();

                ArrayList list = new ArrayList();

                while (reader.Read())
                {
                    // Each row goes through the private constructor, which costs one database time
                    // query per row before the fields are overwritten.
                    list.Add(new ScormData() {
                        _guidSessionID = (Guid)reader["SessionID"],
                        _userId = (int)reader["UserID"],
                        _guidCourseID = (Guid)reader["theme_id"],
                        _strRefID = (string)reader["RefID"],
                        _sessionLocalTimestamp = (DateTime)reader["sessionTimestamp"]
                    });
                }
                data = new ScormData[list.Count];
                list.CopyTo(data);
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while reading SCORM defined values: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }

            return data;
        }

        /// <summary>
        /// Values are removed before the row, so if RemoveValues throws, the session row stays. The
        /// delete does not check the row count, so deleting an absent row is not an error.
        /// </summary>
        private void RemoveSessionFromDatabase()
        {
            ScormValue.RemoveValues(this);

            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;
            
            try
            {
                con.Open();
                cmd = new SqlCommand("delete tblScormSessions where SessionID=@SessionID", con);
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add(new SqlParameter("@SessionID", System.Data.SqlDbType.UniqueIdentifier));
                cmd.Parameters["@SessionID"].Value = _guidSessionID;

                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw ScormError.MakeException(101, "Error while removing scorm session data: " + e.Message);
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }
        }

        /// <summary>
        /// Tries to create tblSCORMSessions with a getdate() default for sessionTimestamp. Every
        /// failure is swallowed, not only an existing table, so a caller gets no sign that the
        /// table could not be created.
        /// </summary>
        internal static void CheckDatabase()
        {
            SqlConnection con = Veldabex.DataAccess.Database.CreateConnection();
            SqlCommand cmd = null;

            try
            {
                con.Open();
                cmd = new SqlCommand(" CREATE TABLE [dbo].[tblSCORMSessions] ("
                	+ "		[SessionID] [uniqueidentifier] NOT NULL ,"
                	+ "		[UserID] [int] NOT NULL ,"
                	+ "		[theme_id] [uniqueidentifier] NOT NULL ,"
                	+ "		[RefID] [nvarchar] (128) NOT NULL ,"
                	+ "		[sessionTimestamp] [datetime] default(getdate()) NOT NULL ) ON [PRIMARY]", con);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
            catch
            {
                //We don't want to throw an exception if the table already exists
            }
            finally
            {
                if (cmd != null) cmd.Dispose();
                if (con != null) con.Close();
            }
        }
    }
}
