/*
 * Represents one SCORM data-model element for a learner session as a string that loads lazily and
 * is persisted on request. The static Create factory picks a subclass from the variable's
 * properties. Value loads on first read through Read, and Write later stores it with
 * sp_SetSCORMValue inside a caller's transaction. When ScormSession.UseLoadBalancer is on, every
 * assignment is also copied into tblSCORMSessionValues, keyed by session id and element name, and
 * the static Get, GetDirtyValues, Remove and RemoveValues work on those rows. Subclasses override
 * Read to compute values such as child lists, counts, version and student data, or override
 * validation and assignment.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Veldabex.DataAccess;

namespace Veldabex.Scorm
{
	/// <summary>
	/// Base element value: the cached string, a flag for changes not yet written by Write, and a
	/// flag for whether the SCO assigned it; subclasses reach the cache through the protected
	/// _strValue.
	/// </summary>
	internal class ScormValue
	{

        #region static members
        /// <summary>
        /// Chooses the subclass for an element. Read-only variables are matched first by
        /// VariableName (_children, _count, _version), then by full Name, then by a non-empty
        /// LOMID. Writable variables are matched only by full Name. Anything unmatched falls
        /// through to the CMIFeedBack type check and then to a plain ScormValue.
        /// </summary>
        static internal ScormValue Create(ScormData oData, ScormVariable oVar, string strSCORMVarName)
        {
            if (!oVar.AllowWrite)
            {
                switch (oVar.VariableName)
                {
                    case "_children":
                        return new ScormValueChildren(oData, oVar, strSCORMVarName);

                    case "_count":
                        return new ScormValueCount(oData, oVar, strSCORMVarName);

                    case "_version":
                        return new ScormValueVersion(oData, oVar, strSCORMVarName);
                    default:
                        switch(oVar.Name)
                        {
                            case "cmi.core.student_id":
                                return new ScormValueStudentID(oData, oVar, strSCORMVarName);

                            case "cmi.core.student_name":
                                return new ScormValueStudentName(oData, oVar, strSCORMVarName);

                            case "cmi.ins.nav.request_valid.previous":
                                // The three request_valid elements share one class and differ only
                                // in the trailing argument: -1 for previous, 0 for choice, 1 for
                                // continue.
                                return new ScormValueRequestValid(oData, oVar, strSCORMVarName, -1);

                            case "cmi.ins.nav.request_valid.choice":
                                return new ScormValueRequestValid(oData, oVar, strSCORMVarName, 0);

                            case "cmi.ins.nav.request_valid.continue":
                                return new ScormValueRequestValid(oData, oVar, strSCORMVarName, 1);

                            case "cmi.ins.sco_position":
                                return new ScormValueScoPosition(oData, oVar, strSCORMVarName);

                            case "cmi.ins.sco_count":
                                return new ScormValueScoCount(oData, oVar, strSCORMVarName);
                        }

                        // Read-only variables carrying a LOM id take their value from
                        // tblLOMMetadata instead of the session value store.
                        if (Guid.Empty != oVar.LOMID)
                        {
                            return new ScormValueLOM(oData, oVar, strSCORMVarName);
                        }
                        // Leaving the switch here, instead of returning, lets read-only elements
                        // still reach the feedback-type check below.
                        break;
                }
            }
            else
            {
                switch (oVar.Name)
                {
                    case "cmi.comments":
                        return new ScormValueComments(oData, oVar, strSCORMVarName);
                    case "cmi.core.lesson_status":
                        return new ScormValueLessonStatus(oData, oVar, strSCORMVarName);
                }
            }

            // Reached by both branches when nothing above matched, so both read-only and writable
            // CMIFeedBack variables get interaction-type validation.
            if ("CMIFeedBack" == oVar.Type.Name)
            {
                return new ScormValueFeedback(oData, oVar, strSCORMVarName);
            }

            return new ScormValue(oData, oVar, strSCORMVarName);
        }
        #endregion


        #region members and properties
        ScormData _oData = null;
		ScormVariable _oVariable = null;
		string _strSCORMVarName = null;
		/// <summary>
		/// Null means "not loaded yet"; the base MustRead triggers Read while this is null.
		/// </summary>
		protected string _strValue = null;
        /// <summary>
        /// Set by every Value assignment and cleared only by Write after its command runs.
        /// </summary>
        bool _bDirty = false;
        /// <summary>
        /// Records whether the SCO itself assigned the value; it is copied to the bSetBySCO column
        /// in load-balanced mode.
        /// </summary>
        bool _bSetBySCO = false;

        internal ScormData Data
        {
            get { return _oData; }
        }

        internal ScormVariable Variable
        {
            get { return _oVariable; }
        }

        internal string Name
        {
            get { return _strSCORMVarName; }
        }

		/// <summary>
		/// Entry point for the SCO. Both directions validate access first. On set, validation runs
		/// before SetBySCO and Value, so a rejected write leaves the value and both flags
		/// unchanged.
		/// </summary>
		internal virtual string ValueSCO
		{
			get
			{
                DoValidateRead();
				return Value;
			}
			set
			{
				DoValidateWrite(value);
                SetBySCO = true;
				Value = value;
			}
		}

        internal bool SetBySCO
        {
            get { return _bSetBySCO; }
            set 
            {
                // The flag can only become true for writable variables; setting it on a read-only
                // variable stores false.
                _bSetBySCO = (Variable.AllowWrite && value);
            }
        }

		internal string Value
		{
			// Loads on demand. If Read leaves the cache null (no stored row and a null
			// InitialValue), error 401 is thrown instead of returning null.
			get
			{
				if(  MustRead()  )
				{
					Read();
					if(  !IsValid  )
					{
						throw( ScormError.MakeException( 401 ,string.Format( "Unexpected: value of {0} is NULL" , _strSCORMVarName ) ) );
					}
				}
				return _strValue;
			}
			// Any assignment marks the value dirty, whether it comes from the SCO or from internal
			// code. In load-balanced mode it is saved immediately so a later Get on another
			// request can rebuild it.
			set
			{
                _strValue = value;
                Dirty = true;
                if (ScormSession.UseLoadBalancer)
                {
                    SaveToDatabase();
                }
            }
        }

        internal bool IsValid
        {
            // False until a load or an assignment has put a non-null string in the cache.
            get { return null != _strValue; }
        }

        internal bool Dirty
		{
			get {return this._bDirty;}
			set {this._bDirty = value;}
		}
		#endregion

        #region constructor
        internal ScormValue(ScormData oData, ScormVariable  oVar, string strSCORMVarName)
		{
			_oData = oData;
			_oVariable = oVar;
			_strSCORMVarName = strSCORMVarName;
		}
		#endregion

		#region public methods

		/// <summary>
		/// The base loads once and then serves the cache; ScormValueCount overrides this to
		/// recompute on every read.
		/// </summary>
		protected virtual bool MustRead()
		{
			return (null == _strValue);
		}
        /// <summary>
        /// Opens a dedicated connection for one load. Any exception, including a ScormError already
        /// raised by Read(SqlConnection), is rethrown as a GENERAL error with the original message
        /// appended. The connection is closed in every case.
        /// </summary>
        internal virtual void Read()
		{
            SqlConnection oConnection = Database.CreateConnection();

            try
            {
                oConnection.Open();
                Read(oConnection);
            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while reading value from database: " + eX.Message);
            }
            finally
            {
                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }
		}

        /// <summary>
        /// Looks up the stored value with sp_GetSCORMValue by element name, course id, ref id and
        /// user id. If the procedure returns no row, InitialValue is used, and it may be null,
        /// which makes the Value getter throw 401.
        /// </summary>
        internal virtual void Read(SqlConnection oConnection)
		{
            SqlCommand oCommand = new SqlCommand("sp_GetSCORMValue", oConnection);
            oCommand.CommandType = CommandType.StoredProcedure;

            oCommand.Parameters.Add(new SqlParameter("@VariableName", SqlDbType.VarChar, 255));
            oCommand.Parameters["@VariableName"].Value = Name;

            oCommand.Parameters.Add(new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));
            oCommand.Parameters["@theme_id"].Value = Data.CourseID;

            oCommand.Parameters.Add(new SqlParameter("@RefId", SqlDbType.VarChar, 1024));

            // Theme-scoped variables pass an empty RefId, so their lookup does not depend on
            // Data.RefID.
            if (!Variable.ScopeIsTheme)
            {
                oCommand.Parameters["@RefId"].Value = Data.RefID;
            }
            else
            {
                oCommand.Parameters["@RefId"].Value = "";
            }

            oCommand.Parameters.Add(new SqlParameter("@UserId", SqlDbType.Int));
            oCommand.Parameters["@UserId"].Value = Data.UserId;

            SqlDataReader oReader = null;
            try
            {
                oReader = oCommand.ExecuteReader();
                if (oReader.Read())
                {
                    // Only the Data column of the first row is used. A database NULL there makes
                    // GetString throw, and that exception is wrapped below.
                    _strValue = oReader.GetString(oReader.GetOrdinal("Data"));
                }
                else
                {
                    _strValue = Variable.InitialValue;
                }
            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while reading LOM value from database: " + eX.Message);
            }
            finally
            {
                if (null != oReader)
                {
                    oReader.Close();
                }
            }
		}

        /// <summary>
        /// Stores the value with sp_SetSCORMValue on the caller's transaction without committing.
        /// The caller owns commit and rollback.
        /// </summary>
        internal void Write(SqlTransaction oTransaction, DateTime? scoTimestamp)
        {
            SqlCommand oCommand = new SqlCommand("sp_SetSCORMValue", oTransaction.Connection);

            oCommand.CommandType = CommandType.StoredProcedure;
            oCommand.Transaction = oTransaction;

            oCommand.Parameters.Add(new SqlParameter("@VariableName", SqlDbType.VarChar, 255));
            oCommand.Parameters["@VariableName"].Value = Name;

            oCommand.Parameters.Add(new SqlParameter("@Data", SqlDbType.VarChar, 4096));
            // Goes through the Value getter, so a value that was never loaded is read first on a
            // separate connection, and a null result throws 401 before anything is written.
            oCommand.Parameters["@Data"].Value = Value;

            oCommand.Parameters.Add(new SqlParameter("@VariableID", SqlDbType.UniqueIdentifier));
            oCommand.Parameters["@VariableID"].Value = Variable.ID;

            oCommand.Parameters.Add(new SqlParameter("@SessionId", SqlDbType.UniqueIdentifier));
            oCommand.Parameters["@SessionId"].Value = Data.SessionID;
            
            oCommand.Parameters.Add(new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));
            oCommand.Parameters["@theme_id"].Value = Data.CourseID;

            oCommand.Parameters.Add(new SqlParameter("@RefId", SqlDbType.VarChar, 1024));

            // Same RefId rule as in Read, so a theme-scoped value is written and read back under
            // the same empty ref id.
            if (!Variable.ScopeIsTheme)
            {
                oCommand.Parameters["@RefId"].Value = Data.RefID;
            }
            else
            {
                oCommand.Parameters["@RefId"].Value = "";
            }
            
            oCommand.Parameters.Add(new SqlParameter("@UserId", SqlDbType.Int));
            oCommand.Parameters["@UserId"].Value = Data.UserId;

            oCommand.Parameters.Add(new SqlParameter("@ScoTimestamp", SqlDbType.DateTime));
            oCommand.Parameters["@ScoTimestamp"].Value = scoTimestamp;

            oCommand.ExecuteNonQuery();

            // Reached only if ExecuteNonQuery did not throw, so a failed write leaves the value
            // dirty. The setter changes only the in-memory flag and writes nothing to
            // tblSCORMSessionValues.
            Dirty = false;
        }

        /// <summary>
        /// Extra type information passed to Variable.Type.IsValid; the base supplies none, and
        /// ScormValueFeedback supplies the interaction type.
        /// </summary>
        protected virtual string DoGetSubType()
        {
            return null;
        }

        protected virtual void DoValidateRead()
        {
            Variable.ValidateRead();
        }

        /// <summary>
        /// Variable.ValidateWrite runs first and may throw on its own. After that, an empty string
        /// passes only when AllowEmpty is set; any other string must satisfy the variable's type,
        /// otherwise error 405 reads "&lt;type name&gt; expected.". A null argument makes
        /// strValue.Equals throw NullReferenceException.
        /// </summary>
        protected virtual void DoValidateWrite(string strValue)
        {
            Variable.ValidateWrite();

            if (
                (true == strValue.Equals(string.Empty) && true == Variable.AllowEmpty) ||
                (true == Variable.Type.IsValid(strValue, DoGetSubType()))
            )
            {
                return;
            }

            throw(ScormError.MakeException(405, Variable.Type.Name + " expected."));
        }
        #endregion

        #region database methods

        /// <summary>
        /// Returns null both when load balancing is off and when no row exists for this session and
        /// name, so callers must handle null in either case.
        /// </summary>
        public static ScormValue Get(ScormData scormData, string scormVariableName)
        {
            if (ScormSession.UseLoadBalancer)
            {
                return GetFromDatabase(scormData, scormVariableName);
            }
            return null;
        }


        public void Remove()
        {
            if (ScormSession.UseLoadBalancer)
            {
                RemoveValueFromDatabase();
            }
        }

        /// <summary>
        /// Returns an empty array, never null, when load balancing is off.
        /// </summary>
        public static ScormValue[] GetDirtyValues(ScormData scormData)
        {
            if (ScormSession.UseLoadBalancer)
            {
                return GetValuesFromDatabase(scormData, true);
            }
            return new ScormValue[0];
        }

        public static void RemoveValues(ScormData scormData)
        {
            if (ScormSession.UseLoadBalancer)
            {
                RemoveValuesFromDatabase(scormData.SessionID);
            }
        }

        /// <summary>
        /// Upserts this value's row. It runs an UPDATE by session id and name first and an INSERT
        /// only when that update touched no rows. The update does not change VariableID. The two
        /// statements run on one connection without a transaction, and every failure is rethrown as
        /// a GENERAL error.
        /// </summary>
        private void SaveToDatabase()
        {
            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;

            try
            {
                oConnection.Open();

                oCommand = new SqlCommand("update tblSCORMSessionValues set Data=@Data, bDirty=@bDirty, bSetBySCO=@bSetBySCO where SessionID=@SessionID and Name=@Name",
                                                oConnection);

                oCommand.CommandType = CommandType.Text;

                oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@SessionID"].Value = _oData.SessionID;

                oCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 50));
                oCommand.Parameters["@Name"].Value = _strSCORMVarName;

                oCommand.Parameters.Add(new SqlParameter("@Data", SqlDbType.VarChar, 4096));
                oCommand.Parameters["@Data"].Value = _strValue;

                oCommand.Parameters.Add(new SqlParameter("@bDirty", SqlDbType.Int));
                oCommand.Parameters["@bDirty"].Value = (_bDirty ? 1 : 0);

                oCommand.Parameters.Add(new SqlParameter("@bSetBySCO", SqlDbType.Int));
                oCommand.Parameters["@bSetBySCO"].Value = (_bSetBySCO ? 1 : 0);

                // ExecuteNonQuery returns the number of affected rows; zero means no row exists
                // yet for this session and name.
                if (oCommand.ExecuteNonQuery() < 1)
                {
                    // The update command is disposed before the variable is reused, because the
                    // finally block disposes only whatever oCommand refers to last.
                    oCommand.Dispose();
                    oCommand = new SqlCommand("insert into tblSCORMSessionValues (SessionID, Name, VariableID, Data, bDirty, bSetBySCO) values (@SessionID, @Name, @VariableID, @Data, @bDirty, @bSetBySCO)",
                                                    oConnection);

                    oCommand.CommandType = CommandType.Text;

                    oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                    oCommand.Parameters["@SessionID"].Value = _oData.SessionID;

                    oCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 50));
                    oCommand.Parameters["@Name"].Value = _strSCORMVarName;

                    oCommand.Parameters.Add(new SqlParameter("@VariableID", SqlDbType.UniqueIdentifier));
                    oCommand.Parameters["@VariableID"].Value = _oVariable.ID;

                    oCommand.Parameters.Add(new SqlParameter("@Data", SqlDbType.VarChar, 4096));
                    oCommand.Parameters["@Data"].Value = _strValue;

                    oCommand.Parameters.Add(new SqlParameter("@bDirty", SqlDbType.Int));
                    oCommand.Parameters["@bDirty"].Value = (_bDirty ? 1 : 0);

                    oCommand.Parameters.Add(new SqlParameter("@bSetBySCO", SqlDbType.Int));
                    oCommand.Parameters["@bSetBySCO"].Value = (_bSetBySCO ? 1 : 0);

                    if (oCommand.ExecuteNonQuery() < 1)
                    {
                        // This plain Exception is caught just below and rewrapped as a GENERAL
                        // ScormError.
                        throw (new Exception("failed to save value to database"));
                    }
                }

            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while saving scorm value: " + eX.Message);
            }
            finally
            {
                if (null != oCommand)
                {
                    oCommand.Dispose();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds one value from its mirror row. The stored VariableID is looked up in
        /// Data.VariablesById, and Create is called so the same subclass comes back. Returns null
        /// when no row matches.
        /// </summary>
        private static ScormValue GetFromDatabase(ScormData scormData, string scormVariableName)
        {
            ScormValue record = null;

            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;
            SqlDataReader oReader = null;

            try
            {
                oConnection.Open();

                oCommand = new SqlCommand("select * from tblSCORMSessionValues where SessionID=@SessionID and Name=@Name", oConnection);
                oCommand.CommandType = CommandType.Text;
                oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@SessionID"].Value = scormData.SessionID;
                oCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 50));
                oCommand.Parameters["@Name"].Value = scormVariableName;

                oReader = oCommand.ExecuteReader();

                if (oReader.Read())
                {
                    ScormVariable variable = (ScormVariable)scormData.VariablesById[(Guid)oReader["VariableID"]];

                    record = ScormValue.Create(scormData, variable, scormVariableName);
                    // Fields are set directly rather than through Value, so the stored dirty and
                    // set-by-SCO state is kept and no save back to the table is triggered.
                    record._strValue = (string)oReader["Data"];
                    record._bDirty = (1 == (int)oReader["bDirty"]);
                    record._bSetBySCO = (1 == (int)oReader["bSetBySCO"]);
                }
            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while reading SCORM value: " + eX.Message);
            }
            finally
            {
                if (null != oReader)
                {
                    oReader.Close();
                }

                if (null != oCommand)
                {
                    oCommand.Dispose();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }

            return record;
        }

        /// <summary>
        /// Deletes this element's mirror row; no error is raised when the row does not exist.
        /// </summary>
        private void RemoveValueFromDatabase()
        {
            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;

            try
            {
                oConnection.Open();

                oCommand = new SqlCommand("delete tblScormSessionValues where SessionID=@SessionID and Name=@Name", oConnection);

                oCommand.CommandType = CommandType.Text;

                oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@SessionID"].Value = _oData.SessionID;

                oCommand.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 50));
                oCommand.Parameters["@Name"].Value = _strSCORMVarName;

                oCommand.ExecuteNonQuery();

            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while removing scorm value data: " + eX.Message);
            }
            finally
            {
                if (null != oCommand)
                {
                    oCommand.Dispose();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes every mirror row of the given session.
        /// </summary>
        private static void RemoveValuesFromDatabase(Guid SessionID)
        {
            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;

            try
            {
                oConnection.Open();

                oCommand = new SqlCommand("delete tblScormSessionValues where SessionID=@SessionID", oConnection);

                oCommand.CommandType = CommandType.Text;

                oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@SessionID"].Value = SessionID;

                oCommand.ExecuteNonQuery();

            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while removing scorm values: " + eX.Message);
            }
            finally
            {
                if (null != oCommand)
                {
                    oCommand.Dispose();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds every mirror row of the session, or only those with bDirty not zero when
        /// onlyDirty is true, using the same steps as GetFromDatabase. With no matching rows it
        /// returns an empty array.
        /// </summary>
        protected static ScormValue[] GetValuesFromDatabase(ScormData scormData, bool onlyDirty)
        {
            ScormValue[] list = new ScormValue[0];

            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;
            SqlDataReader oReader = null;

            try
            {
                oConnection.Open();

                if (onlyDirty)
                {
                    oCommand = new SqlCommand("select * from tblSCORMSessionValues where SessionID=@SessionID and bDirty<>0", oConnection);
                }
                else
                {
                    oCommand = new SqlCommand("select * from tblSCORMSessionValues where SessionID=@SessionID", oConnection);
                }

                oCommand.CommandType = CommandType.Text;
                oCommand.Parameters.Add(new SqlParameter("@SessionID", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@SessionID"].Value = scormData.SessionID;

                oReader = oCommand.ExecuteReader();

                ArrayList valuesList = new ArrayList();

                while (oReader.Read())
                {
                    ScormVariable variable = (ScormVariable)scormData.VariablesById[(Guid)oReader["VariableID"]];
                    string name = (string)oReader["Name"];

                    ScormValue record = ScormValue.Create(scormData, variable, name);
                    record._strValue = (string)oReader["Data"];
                    record._bDirty = (1 == (int)oReader["bDirty"]);
                    record._bSetBySCO = (1 == (int)oReader["bSetBySCO"]);
                    valuesList.Add(record);
                }

                // The untyped ArrayList is copied into a typed array of exactly the number of rows
                // read.
                list = new ScormValue[valuesList.Count];
                valuesList.CopyTo(list);
            }
            catch (Exception eX)
            {
                throw ScormError.MakeException(ScormError.GENERAL,
                    "Error while reading SCORM value: " + eX.Message);
            }
            finally
            {
                if (null != oReader)
                {
                    oReader.Close();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }

            return list;
        }

        /// <summary>
        /// Tries to create tblSCORMSessionValues. The catch is empty, so a table that already
        /// exists, or any other failure such as a failed connection, ends silently. Calling it more
        /// than once therefore has no visible effect.
        /// </summary>
        internal static void CheckDatabase()
        {
            SqlConnection oConnection = Database.CreateConnection();
            SqlCommand oCommand = null;

            try
            {
                oConnection.Open();

                // Column sizes match the command parameters used above: Name nvarchar 50 and Data
                // varchar 4096, with every column NOT NULL.
                oCommand = new SqlCommand(@"CREATE TABLE [dbo].[tblSCORMSessionValues] (
		[SessionID] [uniqueidentifier] NOT NULL ,
		[Name] [nvarchar] (50) NOT NULL ,
		[VariableID] [uniqueidentifier] NOT NULL ,
		[Data] [varchar] (4096) NOT NULL ,
		[bDirty] [int] NOT NULL ,
		[bSetBySCO] [int] NOT NULL
	) ON [PRIMARY]",
                                         oConnection);

                oCommand.CommandType = CommandType.Text;

                oCommand.ExecuteNonQuery();

            }
            catch
            {
            }
            finally
            {
                if (null != oCommand)
                {
                    oCommand.Dispose();
                }

                if (null != oConnection)
                {
                    oConnection.Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Computes the comma-separated list of child element names under the variable's namespace.
    /// </summary>
    internal class ScormValueChildren : ScormValue
    {
        internal ScormValueChildren(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Takes each non-keyword variable whose name starts with NameSpace, drops the prefix and
        /// the following dot, skips a leading "n.", and keeps the text up to the next dot. Example:
        /// with namespace "cmi.core", "cmi.core.score.raw" gives "score". With namespace
        /// "cmi.interactions", "cmi.interactions.n.id" leaves "n.id", skips "n." and gives "id".
        /// </summary>
        internal override void Read()
        {
            _strValue = string.Empty;
            string strNameSpace = Variable.NameSpace;
            ArrayList list = new ArrayList();

            foreach (ScormVariable var in Data.Variables.Values)
            {

                if (!var.IsKeyWord)
                {
                    string sName = var.Name;

                    if (
                        (sName.Length >= strNameSpace.Length) &&
                        (true == sName.Substring(0, strNameSpace.Length).Equals(strNameSpace))
                        )
                    {
                        sName = sName.Substring(strNameSpace.Length + 1, sName.Length - strNameSpace.Length - 1);

                        int iStart;
                        if ("n." == sName.Substring(0, 2))
                        {
                            iStart = 2;
                        }
                        else
                        {
                            iStart = 0;
                        }

                        int iCPos = sName.IndexOf(".", iStart);

                        if (-1 == iCPos)
                        {
                            iCPos = sName.Length;
                        }

                        sName = sName.Substring(iStart, iCPos - iStart);


                        // Each child name is listed once; the first variable that yields a name
                        // decides whether it is included.
                        if (-1 == list.LastIndexOf(sName))
                        {

                            // A direct read-only child is listed only if it currently yields a
                            // non-null value after Read. Other children are listed without a
                            // check.
                            if (
                                (var.VariableName == sName) &&
                                (true == var.AllowRead) &&
                                (false == var.AllowWrite)
                                )
                            {
                                ScormValue oVal = Data.DoFindValue(var.Name);

                                // Skips this very object, since calling Read on it would re-enter
                                // this method.
                                if ((object)oVal == (object)this)
                                {
                                    continue;
                                }

                                // Read is called directly rather than through Value, so the child
                                // is loaded or recomputed even if it was cached before.
                                oVal.Read();

                                if (!oVal.IsValid)
                                {
                                    continue;
                                }
                            }

                            list.Add(sName);
                        }
                    }
                }
            }

            // Names are joined in the order Data.Variables.Values enumerated them, for example
            // "score,lesson_status" with no spaces. An empty list leaves the empty string, which
            // is still a valid value.
            foreach (string sName in list)
            {
                if (false == _strValue.Equals(string.Empty))
                {
                    _strValue += ",";
                }
                _strValue += sName;
            }
        }
    }

    /// <summary>
    /// Reports the larger of a count from the database and the next free index found among the
    /// current session's values.
    /// </summary>
    internal class ScormValueCount : ScormValue
    {
        /// <summary>
        /// -1 means the stored-procedure count has not been fetched yet. After the first Read it is
        /// cached for the object's lifetime, while the index scan runs again on every read.
        /// </summary>
        int _iDBCount = -1;

        internal ScormValueCount(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        protected override bool MustRead()
        {
            // Always true, so every read of Value recomputes the count.
            return true;
        }

        /// <summary>
        /// Removes the last segment of the element name, then also removes a trailing numeric
        /// segment if one remains. Example: "cmi.objectives.3._count" first becomes
        /// "cmi.objectives.3", and because "3" is a number the result is "cmi.objectives". A name
        /// without a dot gives an empty string.
        /// </summary>
        internal string NameSpace
        {
            get
            {
                string strSCORMVarName = Name;

                int iCPos = strSCORMVarName.LastIndexOf(".");

                if (-1 == iCPos)
                {
                    return string.Empty;
                }

                string strNameSpace = strSCORMVarName.Substring(0, iCPos);

                int iZPos = -1;
                int iSPos = strNameSpace.LastIndexOf(".");

                // iZPos is always -1, so the first test only checks that a dot is still present.
                if ((iZPos != iSPos) && (true == ScormType.IsNumber(strNameSpace.Substring(iSPos + 1))))
                {
                    strNameSpace = strNameSpace.Substring(0, iSPos);
                }

                return strNameSpace;
            }
        }

        /// <summary>
        /// Scans value names that start with NameSpace and parses the segment right after it as an
        /// integer. It returns one more than the highest number found, or 0 if there is none.
        /// Example: "cmi.interactions.0.id" and "cmi.interactions.2.time" give 3. Non-numeric
        /// segments are dropped by the empty catch, and names with no further dot are ignored.
        /// </summary>
        internal int DoReadIndexFromData()
        {
            int iIndex = 0;
            string strNameSpace = NameSpace;

            if (false == ScormSession.UseLoadBalancer)
            {

                foreach (ScormValue record in Data.Values.Values)
                {

                    string sName = record.Name;

                    if (
                        (sName.Length >= strNameSpace.Length) &&
                        (true == sName.Substring(0, strNameSpace.Length).Equals(strNameSpace))
                        )
                    {
                        int iCPos = sName.IndexOf(".", strNameSpace.Length + 1);

                        if (-1 != iCPos)
                        {
                            sName = sName.Substring(strNameSpace.Length + 1, iCPos - strNameSpace.Length - 1);
                            try
                            {
                                int iSName = Convert.ToInt32(sName);
                                if (iSName >= iIndex)
                                    iIndex = iSName + 1;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            else
            {
                // In load-balanced mode the scan uses all mirror rows of the session (including
                // clean ones) instead of the in-memory Data.Values.
                ScormValue[] database = GetValuesFromDatabase(Data, false);

                foreach (ScormValue record in database)
                {
                    string sName = record.Name;

                    if ((sName.Length >= strNameSpace.Length) &&
                        (sName.Substring(0, strNameSpace.Length).Equals(strNameSpace)))
                    {
                        int iCPos = sName.IndexOf(".", strNameSpace.Length + 1);

                        if (-1 != iCPos)
                        {
                            sName = sName.Substring(strNameSpace.Length + 1, iCPos - strNameSpace.Length - 1);
                            try
                            {
                                int iSName = Convert.ToInt32(sName);
                                if (iSName >= iIndex)
                                    iIndex = iSName + 1;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            return iIndex;
        }

        internal override void Read(SqlConnection oConnection)
        {
            if (-1 == _iDBCount)
            {
                SqlCommand oCommand = new SqlCommand("sp_GetSCORMValueCount", oConnection);
                oCommand.CommandType = CommandType.StoredProcedure;

                int iCPos = Name.LastIndexOf(".");
                string strIndexNameSpace = Name.Substring(0, iCPos);

                oCommand.Parameters.Add(new SqlParameter("@IndexNameSpace", SqlDbType.VarChar, 255));
                oCommand.Parameters["@IndexNameSpace"].Value = strIndexNameSpace;

                oCommand.Parameters.Add(new SqlParameter("@theme_id", SqlDbType.UniqueIdentifier));
                oCommand.Parameters["@theme_id"].Value = Data.CourseID;

                oCommand.Parameters.Add(new SqlParameter("@RefId", SqlDbType.VarChar, 1024));
                oCommand.Parameters["@RefId"].Value = Data.RefID;

                oCommand.Parameters.Add(new SqlParameter("@UserId", SqlDbType.Int));
                oCommand.Parameters["@UserId"].Value = Data.UserId;

                oCommand.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int));
                // The count is taken from the procedure's RETURN value, not from a result set.
                oCommand.Parameters["@Count"].Direction = ParameterDirection.ReturnValue;

                oCommand.ExecuteNonQuery();

                _iDBCount = (int)oCommand.Parameters["@Count"].Value;
            }

            int iIndex = DoReadIndexFromData();
            if (iIndex > _iDBCount)
            {
                _strValue = iIndex.ToString();
            }
            else
            {
                _strValue = _iDBCount.ToString();
            }
        }
    }

    /// <summary>
    /// Always reports ScormData.VERSION and never touches the database.
    /// </summary>
    internal class ScormValueVersion : ScormValue
    {
        internal ScormValueVersion(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        internal override void Read()
        {
            _strValue = ScormData.VERSION;
        }
    }

    internal class ScormValueStudentID : ScormValue
    {
        internal ScormValueStudentID(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Uses the pseudonym when pseudonymising is on, otherwise the user's logon from v_Users.
        /// If no row exists the value stays null, so Value throws 401.
        /// </summary>
        internal override void Read()
        {
            if (this.Data.DoPseudonymiseScormData)
            {
                _strValue = this.Data.UserPseudonym;
            }
            else
            {
                _strValue = this.GetUserLogon(this.Data.UserId);

            }
        }

        private string GetUserLogon(int userId)
        {
            DataSet ds = null;
            DbAccess dbAccess = new DbAccess();
            string logon = null;

            try
            {
                ds = dbAccess.GetDataSetRows(string.Format(@"select descUserCn from v_Users where intUserCn={0}", Data.UserId));

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    logon = (string)ds.Tables[0].Rows[0]["descUserCn"];
                }

                // Logons longer than 255 characters are cut to their first 255.
                if (logon != null && logon.Length > 255)
                {
                    logon = logon.Substring(0, 255);
                }
            }
            finally
            {
                if (null != ds)
                {
                    ds.Dispose();
                }
                dbAccess.CloseConnection();
            }

            return logon;
        }
    }

    internal class ScormValueStudentName : ScormValue
    {
        internal ScormValueStudentName(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Pseudonymising yields an empty string, a valid non-null value, instead of a name.
        /// </summary>
        internal override void Read()
        {
            if (this.Data.DoPseudonymiseScormData)
            {
                _strValue = string.Empty;
            }
            else
            {
                // Starts as empty so a missing row still gives a non-null value and the length
                // check below has a string to test.
                _strValue = string.Empty;
                DataSet ds = null;
                DbAccess dbAccess = new DbAccess();

                try
                {
                    ds = dbAccess.GetDataSetRows(string.Format(@"select dbo.fn_GetSCORMUserName({0})", Data.UserId));
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        _strValue = string.Format(@"{0}", (string)ds.Tables[0].Rows[0][0]);
                    }
                    // Names are cut to their first 255 characters, the same limit as the student
                    // id.
                    if (_strValue.Length > 255)
                    {
                        _strValue = _strValue.Substring(0, 255);
                    }
                }
                finally
                {
                    if (null != ds)
                    {
                        ds.Dispose();
                    }
                    dbAccess.CloseConnection();
                }
            }
        }
    }

    internal class ScormValueComments : ScormValue
    {
        internal ScormValueComments(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Appends instead of replacing. Only the setter is overridden; the getter is inherited.
        /// Example: stored "abc" plus a write of "def" gives "abcdef". Validation runs on the
        /// combined text, so type rules apply to the total. Reading Value first may load the stored
        /// comments.
        /// </summary>
        internal override string ValueSCO
        {
            set
            {
                string strValue = Value + value;
                DoValidateWrite(strValue);
                SetBySCO = true;
                Value = strValue;
            }
        }
    }

    internal class ScormValueLessonStatus : ScormValue
    {
        internal ScormValueLessonStatus(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Runs the normal type checks first, then rejects "not attempted" with error 405. That
        /// status can therefore never be set through ValueSCO, while internal code writing through
        /// Value bypasses this check.
        /// </summary>
        protected override void DoValidateWrite(string strValue)
        {
            base.DoValidateWrite(strValue);

            if ("not attempted" == strValue)
            {
                throw (ScormError.MakeException(405));
            }
        }
    }

    internal class ScormValueLOM : ScormValue
    {
        internal ScormValueLOM(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Reads the metadata entry from tblLOMMetadata by course id, ref id and LOM id, all passed
        /// as strings, with a null ref id sent as DBNull. With no row it falls back to
        /// InitialValue. Exceptions are not wrapped here but are wrapped by the calling Read().
        /// </summary>
        internal override void Read(SqlConnection oConnection)
        {
            string strSQL = "SELECT  data  FROM  tblLOMMetadata  WHERE (theme_id = @theme_id)  AND (ref_id = @ref_id) AND (lom_id = @lom_id)";
            SqlCommand oCommand = new SqlCommand(strSQL, oConnection);
            oCommand.CommandType = CommandType.Text;

            oCommand.Parameters.Add(new SqlParameter("@theme_id", SqlDbType.VarChar, 36));
            oCommand.Parameters["@theme_id"].Value = Data.CourseID.ToString();

            oCommand.Parameters.Add(new SqlParameter("@ref_id", SqlDbType.VarChar, 1024));
            oCommand.Parameters["@ref_id"].Value = (object)Data.RefID ?? DBNull.Value;

            oCommand.Parameters.Add(new SqlParameter("@lom_id", SqlDbType.VarChar, 36));
            oCommand.Parameters["@lom_id"].Value = Variable.LOMID.ToString();

            SqlDataReader oReader = null;
            try
            {
                oReader = oCommand.ExecuteReader();

                if (oReader.Read())
                {
                    _strValue = oReader.GetString(oReader.GetOrdinal("data"));
                }
                else
                {
                    _strValue = Variable.InitialValue;
                }
            }
            finally
            {
                if (null != oReader)
                {
                    oReader.Close();
                }
            }
        }
    }

    /// <summary>
    /// Validates a feedback element against the type of the interaction it belongs to.
    /// </summary>
    internal class ScormValueFeedback : ScormValue
    {
		private const string CMIVAR_INTERACTIONS_TYPE_FORMAT = @"cmi.interactions.{0}.type";

        internal ScormValueFeedback(ScormData oData, ScormVariable oVar, string strSCORMVarName) :
            base(oData, oVar, strSCORMVarName)
        {
        }

        /// <summary>
        /// Extracts the interaction index from the element name, for example
        /// "cmi.interactions.4.student_response" gives "4" and then "cmi.interactions.4.type". The
        /// built name is cached in a field, but the type value is fetched again on every call.
        /// Reading it may load the value or throw 401 if it is unset.
        /// </summary>
        protected override string DoGetSubType()
        {
            if (null == strSCORMInteractiveTypeVarName)
            {
                int iStart = "cmi.interactions.".Length;

                string sID = Name.Substring(iStart, Name.IndexOf(".", iStart) - iStart);

                strSCORMInteractiveTypeVarName = string.Format(CMIVAR_INTERACTIONS_TYPE_FORMAT, sID);
            }

            return Data.DoFindValue(strSCORMInteractiveTypeVarName).Value;
        }

        /// <summary>
        /// Name of the matching interaction type element; null until DoGetSubType first builds it.
        /// </summary>
        private string strSCORMInteractiveTypeVarName = null;
    }
}
