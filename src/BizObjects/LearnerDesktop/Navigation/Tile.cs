/*
 * Builds a navigation tile from a namespaced XML element, then runs the tile's stored procedure
 * and turns its settings into what the tile needs to render. The constructor reads a fixed set of
 * child elements into private fields, and most of the other members read those fields. A caller
 * first checks visibility with CheckUserAccess. It then builds the SQL parameter list with
 * Parameters, passes that list to ExecuteCommand, and afterwards reads GetFooter, ColumnPattern,
 * ShowColumn, GenerateUrlParameters and RoomParams. ExecuteCommand clears the footer out-value
 * that GetFooter reads, so footer text depends on the order of these calls. Each TileParameter
 * turns one configured parameter node into a SqlParameter for a given user.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

using System.Linq;
using System.Xml.Linq;
using System.Reflection;

using Dapper;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    /// <summary>
    /// A tile configured from one "tile" XML element. It holds its display settings, the procedure
    /// it runs and the preconditions that decide whether a user may see it.
    /// </summary>
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Tile : ViewItemBase
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Tile));

        /// <summary>
        /// One extra stored-procedure argument taken from a "parameter" child node. Its value is
        /// either fixed text or is resolved per user from the user's mandator.
        /// </summary>
        [Serializable()]
        public class TileParameter
        {
            /// <summary>
            /// Selects how CreateParameter resolves the node's text. Static uses the text as the
            /// value. Mandator uses the text as a property or lookup name.
            /// </summary>
            public enum ParameterTypes
            {
                Static = 0,
                Mandator = 1,
            }
            /// <summary>
            /// Taken from the node's "name" attribute. The SQL parameter is named "@" plus this
            /// value, and it is the key in the tile's parameter dictionary.
            /// </summary>
            private string _name;
            private ParameterTypes _type;
            /// <summary>
            /// Either the literal value (Static) or the name of a mandator property or lookup key
            /// (Mandator).
            /// </summary>
            private string _nodeValue;
            /// <summary>
            /// False when the node had no text. In that case every field stays at its default and
            /// the tile drops the parameter.
            /// </summary>
            private bool _validParameter;

            /// <summary>
            /// An empty node leaves the parameter invalid without reading any attributes. A node
            /// with text must carry both "name" and "type" attributes, because their Value is read
            /// without a null check.
            /// </summary>
            internal TileParameter(XElement node)
            {
                if (!String.IsNullOrEmpty(node.Value))
                {
                    _name = node.Attribute("name").Value.ToString();
                    _type = getCommandParameterType(node.Attribute("type").Value);
                    _nodeValue = node.Value.ToString();
                    _validParameter = !String.IsNullOrEmpty(_nodeValue);
                }
            }

            public string Name
            {
                get { return _name; }
            }

            public bool ValidParameter
            {
                get { return _validParameter; }
            }

            /// <summary>
            /// Always returns a parameter named "@"+name. Scalar values are sent as NVarChar text,
            /// while list-valued mandator properties become a parameter built by DbUtil.Param. Any
            /// value that starts with ":" is then treated as a text resource id.
            /// </summary>
            public SqlParameter CreateParameter(AppUser user)
            {
                SqlParameter sqlParam = new SqlParameter("@" + _name, SqlDbType.NVarChar);
                bool addParameter = true;
                string paramValue = null;

                switch (_type)
                {
                    case ParameterTypes.Static:
                        paramValue = _nodeValue;
                        break;

                    case ParameterTypes.Mandator:
                        // Reflection looks up a public property of Mandator whose name matches the
                        // node text exactly. The value is read from the current user's mandator
                        // instance.
                        System.Reflection.PropertyInfo pInfo = typeof(Mandator).GetProperty(_nodeValue.ToString());
                        if (pInfo != null)
                        {
                            object value = pInfo.GetValue(user.Mandator, null);
                            paramValue = value.ToString();
                            // For a bool, GetHashCode gives 1 for true and 0 for false, so the
                            // procedure receives "1" or "0" instead of "True" or "False".
                            if (value is bool)
                            {
                                paramValue = value.GetHashCode().ToString();
                            }

                            // if value is a list then pass it as a table valued parameter to the stored procedure
                            if (value is System.Collections.IList)
                            {
                                // The list parameter built below already carries its value, so the
                                // later assignment from paramValue must be skipped or it would
                                // overwrite that value.
                                addParameter = false;
                                Type listContentType = (value as System.Collections.IList).Count > 0 ? (value as System.Collections.IList)[0]?.GetType() : null;
                                // A list of ints goes to the int overload of DbUtil.Param. Any
                                // other list is turned into a list of strings, with null items
                                // kept as null.
                                sqlParam = value is IEnumerable<int> ? DbUtil.Param("@" + _name, (IEnumerable<int>)value) : DbUtil.Param("@" + _name, (value as System.Collections.IList).Cast<object>().Select(item => item?.ToString()).ToList());
                            }
                        }
                        else
                        {
                            // No property has that name, so the node text is looked up as a key in
                            // the default mandator's values.
                            paramValue = BOMandator.DefaultMandator.LookupValue(_nodeValue.ToString());
                        }
                        break;
                }

                // resolve textresource
                if (paramValue != null && paramValue.ToString().StartsWith(":"))
                {
                    // Example: ":welcome" becomes "welcome". If neither the user's mandator
                    // bundles nor the default mandator's bundles contain that id for the user's
                    // language, the bare "welcome" is sent as the value.
                    paramValue = paramValue.Substring(1);
                    if (user.Mandator.ResourceBundles.Contains(user.LanguageId, paramValue) ||
                        user.Mandator.Default.ResourceBundles.Contains(user.LanguageId, paramValue))
                    {
                        paramValue = user.Mandator.ResourceString(paramValue);
                    }
                }

                if (addParameter)
                {
                    sqlParam.Value = paramValue;
                }
                return sqlParam;
            }

            /// <summary>
            /// An empty or missing type means Static. Otherwise Enum.Parse matches case-sensitively
            /// and accepts "Static", "Mandator" or their numbers 0 and 1. Any other text throws
            /// while the tile is being built.
            /// </summary>
            private ParameterTypes getCommandParameterType(string typeValue)
            {
                ParameterTypes returnType = ParameterTypes.Static;
                if (!String.IsNullOrEmpty(typeValue))
                {
                    returnType = (ParameterTypes)Enum.Parse(typeof(ParameterTypes), typeValue);
                }
                return returnType;
            }
        }

        /// <summary>
        /// Read from the html element's allow attribute ("1" sets it) and exposed as
        /// ReplaceHtmlEntities.
        /// </summary>
        private bool _removeHtmlEntities = false;
        /// <summary>
        /// Raw semicolon-separated "key=value" text from the target element's params attribute. It
        /// is parsed on every read of RoomParams.
        /// </summary>
        private string _roomParams = string.Empty;
        /// <summary>
        /// Footer text or a resource id starting with ":". It stays empty when the tile has no
        /// footer element, and GetFooter then returns an empty string.
        /// </summary>
        private string _footer = string.Empty;
        /// <summary>
        /// Name of an extra SQL parameter that Parameters adds. When it is set, GetFooter also
        /// passes the out value as a second format argument.
        /// </summary>
        private string _footerOutParam = string.Empty;
        /// <summary>
        /// Set by callers through AdditionalFooterInformation and reset to null at the start of
        /// every ExecuteCommand.
        /// </summary>
        private string _footerOutValue = string.Empty;
        private string _baseControl = "~/LearnerDesktop/HomeScreen/Tile/BaseTileControl.ascx";
        private int _recordsPerTile = 3;
        private List<TileManager.TileWidth> _avoidSizes = new List<TileManager.TileWidth>();
        private List<string> _lstColumns = new List<string>();
        private Dictionary<string, string> _dicColumnPattern = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by parameter name. A later node with the same name replaces an earlier one, so
        /// each name appears once in the procedure call.
        /// </summary>
        private Dictionary<string, Tile.TileParameter> _dicAdditionalCommandParameters = new Dictionary<string, TileParameter>();
        private Dictionary<string, string> _dicDynamicGetParameters = new Dictionary<string, string>();
        private Dictionary<string, string> _dicStaticGetParameters = new Dictionary<string, string>();
        /// <summary>
        /// A list rather than a dictionary, so conditions keep the file's order and a repeated
        /// codekey is checked once for each time it appears.
        /// </summary>
        private List<KeyValuePair<string, string>> _dicPreConditions = new List<KeyValuePair<string, string>>();
        private bool _useAjax = true;
        private bool _useUserLanguage = true;
        /// <summary>
        /// Alternative footer resource id, used instead of the main footer once an out value is
        /// known. It is read only when outParameter is present.
        /// </summary>
        private string _footerOutResourceId = string.Empty;

        /// <summary>
        /// Element and attribute names are matched exactly, except the root name, which is compared
        /// in lower case. The codeKey attribute and the title element with its resourceId are
        /// required. Optional elements that are missing leave their field defaults. An optional
        /// element that is present but lacks its attribute fails with a null reference.
        /// </summary>
        internal Tile(XElement node)
            : base(node)
        {
            XNamespace xns = "http://www.welrodor.de/xsd/tiles";

            if (!node.Name.LocalName.ToLower().Equals("tile"))
            {
                throw new Exception(String.Format(
                    "given element node {0} is not a valid tile element", node.Name
                ));
            }
            _codekey = node.Attribute("codeKey").Value;

            _title = node.Element(xns + "title").Attribute("resourceId").Value;
            _shortTitle = node.Elements(xns + "shortTitle").Any() ? node.Element(xns + "shortTitle").Attribute("resourceId").Value : string.Empty;
            _roomButtonText = node.Elements(xns + "roomButtonText").Any() ? node.Element(xns + "roomButtonText").Attribute("resourceId").Value : string.Empty;
            _controller = node.Elements(xns + "controller").Any() ? node.Element(xns + "controller").Attribute("name").Value : string.Empty;
            _component = node.Elements(xns + "component").Any() ? node.Element(xns + "component").Attribute("name").Value : string.Empty;
            if (node.Element(xns + "description") != null)
            {
                _description = node.Element(xns + "description").Attribute("resourceId").Value;
            }
            if (node.Element(xns + "footer") != null)
            {
                _footer = node.Element(xns + "footer").Attribute("resourceId").Value;
                if (node.Element(xns + "footer").Attribute("outParameter") != null)
                {
                    _footerOutParam = node.Element(xns + "footer").Attribute("outParameter").Value;
                }
                if (node.Element(xns + "footer").Attribute("resourceIdWithOut") != null &&
                    !String.IsNullOrEmpty(_footerOutParam))
                {
                    _footerOutResourceId = node.Element(xns + "footer").Attribute("resourceIdWithOut").Value;
                }

            }
            if (node.Element(xns + "icon") != null)
            {
                _iconCssClass = node.Element(xns + "icon").Attribute("cssClass").Value;
            }
            this.Command = node.Element(xns + "command") != null ? node.Element(xns + "command").Attribute("procedure").Value : string.Empty;
            if (!String.IsNullOrEmpty(this.Command))
            {
                if (node.Element(xns + "command").HasAttributes &&
                    node.Element(xns + "command").Attribute("records") != null)
                {
                    // Parsed only when a procedure is configured. Text that is not an integer
                    // throws and aborts building the tile.
                    _recordsPerTile = int.Parse(node.Element(xns + "command").Attribute("records").Value);
                }
            }
            if (node.Element(xns + "html") != null &&
                node.Element(xns + "html").HasAttributes &&
                node.Element(xns + "html").Attribute("allow") != null)
            {
                _removeHtmlEntities = node.Element(xns + "html").Attribute("allow").Value.ToString() == "1";
            }
            if (node.Element(xns + "performance") != null &&
                node.Element(xns + "performance").HasAttributes &&
                node.Element(xns + "performance").Attribute("useAjax") != null)
            {
                // Only the exact text "1" counts as true. Any other value, "true" included, turns
                // Ajax loading off.
                _useAjax = node.Element(xns + "performance").Attribute("useAjax").Value.ToString() == "1";
            }
            if (node.Element(xns + "userLanguage") != null &&
                node.Element(xns + "userLanguage").HasAttributes &&
                node.Element(xns + "userLanguage").Attribute("value") != null)
            {
                _useUserLanguage = node.Element(xns + "userLanguage").Attribute("value").Value.ToString() == "1";
            }
            if (node.Element(xns + "baseControl") != null &&
                node.Element(xns + "baseControl").Attribute("name") != null)
            {
                _baseControl = node.Element(xns + "baseControl").Attribute("name").Value;
            }
            _control = node.Element(xns + "control") != null ? node.Element(xns + "control").Attribute("name").Value : string.Empty;
            this.Room = node.Element(xns + "target") != null ? node.Element(xns + "target").Attribute("room").Value : string.Empty;
            if (node.Element(xns + "target") != null && node.Element(xns + "target").Attribute("params") != null)
            {
                _roomParams = node.Element(xns + "target").Attribute("params").Value.ToString();
            }

            // avoid sizes 
            if (node.Element(xns + "avoidSizes") != null)
            {
                string tileWidths = node.Element(xns + "avoidSizes").Value;
                if (tileWidths.Contains(";"))
                {
                    foreach (string tileWidth in tileWidths.Split(';'))
                    {
                        // Each entry is trimmed and parsed case-sensitively, and duplicates are
                        // skipped. A single value without ";" is parsed ignoring case and is added
                        // without a duplicate check.
                        if (!_avoidSizes.Contains((TileManager.TileWidth)Enum.Parse(typeof(TileManager.TileWidth), tileWidth.Trim())))
                        {
                            _avoidSizes.Add((TileManager.TileWidth)Enum.Parse(typeof(TileManager.TileWidth), tileWidth.Trim()));
                        }
                    }
                }
                else
                {
                    _avoidSizes.Add((TileManager.TileWidth)Enum.Parse(typeof(TileManager.TileWidth), tileWidths.Trim(), true));
                }
            }

            // columns
            if (node.Element(xns + "removeColumns") != null)
            {
                // Example: "a; b;a" yields ["a","b"]. ShowColumn later compares names
                // case-sensitively against this list.
                string columns = node.Element(xns + "removeColumns").Value;
                if (columns.Contains(";"))
                {
                    foreach (string column in columns.Split(';'))
                    {
                        if (!_lstColumns.Contains(column.Trim()))
                        {
                            _lstColumns.Add(column.Trim());
                        }
                    }
                }
                else
                {
                    _lstColumns.Add(columns.Trim());
                }
            }

            // patterns
            if (node.Element(xns + "patterns") != null)
            {
                foreach (var patternNode in node.Element(xns + "patterns").Elements())
                {
                    // Only children named "pattern" in the tiles namespace count. A pattern needs
                    // text and a column attribute, and a later pattern for the same column
                    // replaces the earlier one.
                    if (patternNode.Name.ToString().Equals((xns + "pattern").ToString()))
                    {
                        if (!String.IsNullOrEmpty(patternNode.Value) &&
                            patternNode.Attribute("column") != null)
                        {
                            if (!_dicColumnPattern.ContainsKey(patternNode.Attribute("column").Value.ToString()))
                            {
                                _dicColumnPattern.Add(patternNode.Attribute("column").Value.ToString(), string.Empty);
                            }
                            _dicColumnPattern[patternNode.Attribute("column").Value.ToString()] =
                                patternNode.Value.ToString();
                        }
                    }
                    else
                    {
                        Log.Warn(String.Format(
                            "wrong child element for patterns detected as {0}", patternNode.Name
                        ));
                    }
                }
            }

            // parameters
            if (node.Element(xns + "parameters") != null)
            {
                foreach (var paramNode in node.Element(xns + "parameters").Elements(xns + "parameter"))
                {
                    Tile.TileParameter param = new TileParameter(paramNode);
                    if (param.ValidParameter)
                    {
                        if (!_dicAdditionalCommandParameters.ContainsKey(param.Name))
                        {
                            _dicAdditionalCommandParameters.Add(param.Name, param);
                        }
                        else
                        {
                            _dicAdditionalCommandParameters[param.Name] = param;
                        }
                    }
                }
            }
            if (node.Element(xns + "conditions") != null)
            {
                foreach (var conditionNode in node.Element(xns + "conditions").Elements(xns + "condition"))
                {
                    // Missing attributes leave empty strings, so a condition without a value
                    // compares against "" in the default branch of CheckUserAccess.
                    string _codeKey = string.Empty;
                    string _value = string.Empty;

                    if (conditionNode.HasAttributes && conditionNode.Attribute("codekey") != null)
                    {
                        _codeKey = conditionNode.Attribute("codekey").Value.ToString();
                    }
                    if (conditionNode.HasAttributes && conditionNode.Attribute("value") != null)
                    {
                        _value = conditionNode.Attribute("value").Value.ToString();
                    }

                    _dicPreConditions.Add(new KeyValuePair<string, string>(_codeKey, _value));
                }
            }
        }

        public string BaseControl
        {
            get { return _baseControl; }
        }

        /// <summary>
        /// Returns an empty string when no pattern is configured. A pattern starting with ":" is
        /// replaced by the user's resource string for the rest of the text.
        /// </summary>
        public string ColumnPattern(string column, AppUser appUser)
        {
            string columnPattern = string.Empty;
            if (_dicColumnPattern.ContainsKey(column))
            {
                columnPattern = _dicColumnPattern[column];
                // check textresources
                if (columnPattern.StartsWith(":"))
                {
                    columnPattern = appUser.ResourceString(columnPattern.Substring(1));
                }
            }
            return columnPattern;
        }

        /// <summary>
        /// A column is hidden only if its exact name was listed in removeColumns.
        /// </summary>
        public bool ShowColumn(string column)
        {
            return _lstColumns.Contains(column) == false;
        }

        public int TotalRecords
        {
            set { _recordsPerTile = value; }
            get { return _recordsPerTile; }
        }

        public string AdditionalFooterParameter
        {
            get { return _footerOutParam; }
        }

        public string AdditionalFooterInformation
        {
            get { return _footerOutValue; }
            set { _footerOutValue = value; }
        }

        /// <summary>
        /// Static entries go in first. Dynamic entries map a URL key to a column name and take that
        /// row cell's value, replacing any static entry with the same key. Example:
        /// {"id":"course_id"} with course_id=42 gives id=42. Dynamic entries are skipped for a null
        /// row, a missing column or a DBNull cell.
        /// </summary>
        public Dictionary<string, object> GenerateUrlParameters(DataRow row)
        {
            Dictionary<string, object> paramList = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> param in _dicStaticGetParameters)
            {
                if (!paramList.ContainsKey(param.Key))
                {
                    paramList.Add(param.Key, param.Value);
                }
                else
                {
                    paramList[param.Key] = param.Value;
                }
            }

            foreach (KeyValuePair<string, string> param in _dicDynamicGetParameters)
            {
                if (row != null &&
                    row.Table != null &&
                    row.Table.Columns.Contains(param.Value) &&
                    row[param.Value] != DBNull.Value)
                {
                    if (!paramList.ContainsKey(param.Key))
                    {
                        paramList.Add(param.Key, row[param.Value]);
                    }
                    else
                    {
                        paramList[param.Key] = row[param.Value];
                    }
                }
            }
            return paramList;
        }

        /// <summary>
        /// generates a footer message from the given footer key
        /// </summary>
        /// <returns>Returns resource string for the footer key</returns>
        public string GetFooter(AppUser appUser, int recordsAffected)
        {
            // Only ":"-prefixed footers go through resources and formatting. Any other footer text
            // is returned as it is.
            string footer = string.Empty;

            if (_footer == null)
            {
                footer = String.Format("footer for room {0} not found", _codekey);
            }
            else if (_footer.StartsWith(":"))
            {
                footer = appUser.ResourceString(_footer.Substring(1));
                if (!String.IsNullOrEmpty(_footerOutValue))
                {
                    // Once an out value is known, the resourceIdWithOut text replaces the main
                    // footer text. Its leading character is dropped just like the main key's
                    // colon.
                    footer = appUser.ResourceString(_footerOutResourceId.Substring(1));
                }
                // Example: with text "{0} of {1}", 5 records and out value "12", the result is "5
                // of 12". A negative count leaves the placeholders in place.
                if (recordsAffected >= 0 && footer.Contains("{0}"))
                {
                    if (!String.IsNullOrEmpty(_footerOutParam))
                    {
                        footer = String.Format(footer, recordsAffected, _footerOutValue);
                    }
                    else
                    {
                        footer = String.Format(footer, recordsAffected);
                    }
                }
            }
            else
            {
                footer = _footer;
            }
            return footer;
        }

        public bool ExecuteCommand(List<SqlParameter> sqlParameters, out DataSet resultData)
        {
            resultData = null;

            // Both start as MaxValue so the duration logged in finally comes out as zero if no
            // timing was taken.
            DateTime d_start = DateTime.MaxValue;
            DateTime d_end = DateTime.MaxValue;
            // Clears the previous run's out value so GetFooter cannot show a stale alternative
            // footer.
            this._footerOutValue = null;

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet dsTile = null;
                // A new list holding the same parameter objects, so the loop below can copy
                // entries back into the caller's list by index.
                List<SqlParameter> opParameters = new List<SqlParameter>(sqlParameters.ToArray());
                d_start = DateTime.Now;
                int retVal = dbAccess.GetDataSetRows(out dsTile, this.Command, opParameters);
                d_end = DateTime.Now;

                // A nonzero result from GetDataSetRows is thrown as an exception, caught below and
                // logged, and the method then returns false.
                if (retVal != 0)
                {
                    throw new Exception(
                        string.Format("error executing command {0} for tile {1} with parameters {2}",
                            Command,
                            this.Codekey,
                            DbAccess.FormatParameters(opParameters, true)
                        )
                    );
                }

                // for history completion reasons (running password plugins)
                // dsTile must have table and row-count even if no content is available
                if (dsTile != null)
                {
                    if (dsTile.Tables != null &&
                        dsTile.Tables.Count > 0 &&
                        dsTile.Tables[0].Rows != null &&
                        dsTile.Tables[0].Rows.Count >= 0)
                    {
                        // Accepted whenever at least one table exists, so a result with zero rows
                        // still counts as success.
                        resultData = dsTile;

                        // now get in/out-Parameter from the original sproc 
                        // replace original values for input-output parameters
                        for (int ioCount = 0; ioCount < opParameters.Count; ioCount++)
                        {
                            if (opParameters[ioCount].Direction == ParameterDirection.InputOutput)
                            {
                                // The caller's list is updated at the same positions, which relies
                                // on the provider keeping the parameter order.
                                sqlParameters[ioCount] = opParameters[ioCount];
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Setting the end time here keeps the logged duration meaningful when the call
                // fails.
                d_end = DateTime.Now;
                Tile.Log.Error(ex);
                resultData = null;
            }
            finally
            {
                String logMessage = String.Format("Command {0} was executed in {1} seconds", this.Command, d_end.Subtract(d_start).TotalSeconds);

                Tile.Log.Debug(logMessage);

                // Runs on success and on failure, so the connection opened for this call is always
                // closed.
                dbAccess.CloseConnection();
            }
            // True exactly when a dataset with at least one table was stored. On failure the out
            // argument is null.
            return resultData != null;
        }

        /// <summary>
        /// The room check comes first and fails on a null user or a missing mandator. Preconditions
        /// are then checked in file order, and the first one that fails denies access. With no
        /// preconditions, room availability alone decides.
        /// </summary>
        public bool CheckUserAccess(AppUser user)
        {
            if (user == null)
            {
                Log.Warn(String.Format(
                    "CheckUserAccess(): Given Parameter 'user' is null so no checking for room or qualification possible"));
                return false;
            }
            else
            {
                if (user.Mandator != null)
                {
                    if (!user.Mandator.Rooms.IsRoomAvailable(user, this.Room))
                    {
                        Log.WarnFormat("CheckUserAccess(): checking if the room '{0}' is available for user '{1}' failed", this.Room, user.UserId);
                        return false;
                    }
                }
                else
                {
                    Log.ErrorFormat("CheckUserAccess(): checking if the room '{0}' is available for user '{1}' failed because the user has no Mandator.", this.Room, user.UserId);
                    return false;
                }
            }

            if (_dicPreConditions == null || _dicPreConditions.Count == 0)
            {
                Log.DebugFormat("CheckUserAccess(): no preconditions available to be checked for the given user '{0}'", user.UserId);
                return true;
            }

            Log.DebugFormat("CheckUserAccess(): preconditions available and room available too, checking preconditions for tile '{0}'", this._codekey);

            foreach (var preCon in _dicPreConditions)
            {
                // Condition keys are matched ignoring case. Unknown keys fall through to a lookup
                // of a user attribute with the same name.
                switch (preCon.Key.ToLower())
                {
                    case "hasqualification":
                        if (!user.HasQualification)
                        {
                            Log.InfoFormat("CheckUserAccess(): Access denied due to qualification precondition for tile '{0}', user '{1}' has no qualification", this._codekey, user.UserId);
                            return false;
                        }
                        Log.DebugFormat("CheckUserAccess(): Qualification precondition met for tile '{0}' and user '{1}'", this._codekey, user.UserId);
                        break;

                    case "isrolehigheraslearner":
                        // Only a security level above 10 passes this condition.
                        if (user.SecurityId > 10)
                        {
                            // Logging is done in user.SecurityId
                            break;
                        }

                        Log.InfoFormat(
                            "CheckUserAccess(): Access denied due to higher than learner role level precondition for tile '{0}', user '{1}' has role level {2}",
                            this._codekey, user.UserId, user.SecurityId);
                        return false;

                    case "hasrecertificationfeature":
                        if (!user.Mandator.VeldabexSettings.Features.Recertification.Enabled())
                        {
                            Log.InfoFormat(
                                "CheckUserAccess(): Access denied due to disabled feature recertification for tile '{0}', user '{1}'", this._codekey, user.UserId);
                            return false;
                        }
                        break;

                    case "hascertificationitems":
                        // Opens its own connection and asks a scalar SQL function whether the user
                        // has recertification items. A false result denies access without logging.
                        using (var conn = Database.CreateConnection())
                        {
                            conn.Open();
                            if (!conn.QueryFirstOrDefault<bool>($@"SELECT dbo.fn_UserHasReCertificationItems(@userId)", new { userId = user.UserId }, commandTimeout: Database.CommandTimeout, commandType: CommandType.Text))
                            {
                                return false;
                            }
                        }
                        break;

                    default:
                        try
                        {
                            // A null attribute value lets the condition pass. Otherwise the value
                            // must equal the configured text, ignoring case.
                            object attributeValue = user[preCon.Key];
                            if (attributeValue != null)
                            {
                                if (!attributeValue.ToString().Equals(preCon.Value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return false;
                                }
                            }
                            continue;
                        }
                        catch
                        {
                            // Any failure while reading or comparing the attribute is rethrown as
                            // a generic exception naming the condition and the tile.
                            throw new Exception(string.Format(
                                "Given PreCondition '{0}' for the Tile '{1}' is not a valid condition (not yet implemented).",
                                preCon, this._codekey));
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Example: "a=1;b=x=y" yields {a:"1"} and logs a warning for the malformed pair. The
        /// result is null when the text is empty or no pair is valid, so callers must handle null.
        /// </summary>
        public Dictionary<string, object> RoomParams
        {
            get
            {
                Dictionary<string, object> dicRoomParams = null;
                if (!string.IsNullOrEmpty(_roomParams))
                {
                    foreach (string param in _roomParams.Split(';'))
                    {
                        string[] keyValueParam = param.Split('=');
                        if (keyValueParam.Length == 2)
                        {
                            if (dicRoomParams == null)
                            {
                                dicRoomParams = new Dictionary<string, object>();
                            }
                            // A repeated key keeps its last value.
                            dicRoomParams[keyValueParam[0]] = keyValueParam[1];
                        }
                        else
                        {
                            Log.WarnFormat(
                                "roomParams should be a semicolon separated key-value list (like a=1;b=3;c=23) but was: '{0}' (room: {1})",
                                _roomParams,
                                this._codekey
                            );
                        }
                    }
                }
                return dicRoomParams;
            }
        }

        public bool ReplaceHtmlEntities
        {
            get { return _removeHtmlEntities; }
        }

        public List<SqlParameter> Parameters(AppUser user)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            SqlParameter sqlParam = new SqlParameter("@user_id", user.UserId);
            sqlParameters.Add(sqlParam);

            sqlParam = new SqlParameter("@mandator_id", user.Mandator.Id);
            sqlParameters.Add(sqlParam);

            // When userLanguage is switched off, the fixed id 1031 is sent instead of the user's
            // language.
            sqlParam = new SqlParameter("@language_id", _useUserLanguage ? (object)user.LanguageId : 1031);
            sqlParameters.Add(sqlParam);

            sqlParam = new SqlParameter("@recordsPerTile", TotalRecords);
            sqlParameters.Add(sqlParam);

            sqlParam = new SqlParameter("@recordsInDatabase", SqlDbType.Int, 8);
            sqlParam.Direction = ParameterDirection.Output;
            sqlParameters.Add(sqlParam);

            // additional parameters
            if (AdditionalCommandParameters != null)
            {
                foreach (var addParam in AdditionalCommandParameters)
                {
                    sqlParameters.Add(addParam.Value.CreateParameter(user));
                }
            }

            // print/pdf generator to overwrite
            if (!String.IsNullOrEmpty(_footerOutParam))
            {
                // Created with no value and the default direction. ExecuteCommand copies it back
                // into the caller's list only if its Direction is later set to InputOutput.
                sqlParam = new SqlParameter("@" + _footerOutParam, SqlDbType.Int, 8);
                sqlParameters.Add(sqlParam);
            }

            return sqlParameters;
        }

        public string Command { get; set; }
        public string Room { get; set; }
        public List<TileManager.TileWidth> AvoidSizes { get { return _avoidSizes; } }
        public List<string> RemovedColumns { get { return _lstColumns; } }
        public Dictionary<string, Tile.TileParameter> AdditionalCommandParameters
        {
            get { return _dicAdditionalCommandParameters; }
        }
        /// <summary>
        /// Defaults to true and can be switched off by the performance element or by callers.
        /// </summary>
        public Boolean UseAjaxLoading { get { return _useAjax; } set { _useAjax = value; } }
    }
}
