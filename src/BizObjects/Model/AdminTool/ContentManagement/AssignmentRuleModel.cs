/*
 * Loads, edits, validates and saves a target group assignment rule: its title, description,
 * enabled and exclusive flags, a tree of user queries, and a list of target groups with their
 * conditions. LoadRuleFromDataSet rebuilds the whole object from a five-table DataSet, and
 * SaveDataToDatabase writes it back inside one transaction: the query tree first, then the rule
 * row, then the groups. Property setters call ChangeDetected only when the value really changes.
 * The bulk loader and Update write the fields directly and skip it. Update and Clone deep-copy the
 * query tree and groups so edits to a copy don't reach the source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.DataAccess;
using Veldabex.Utils;
using Veldabex.Web.Model.AdminTool;
using WELRODOR.Utils;
using log4net;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AssignmentRuleModel : AbstractModelBase<Guid>, ICloneable, ITitledModel
    {
        /// <summary>
        /// Backing fields for the change-tracked properties below; Update and LoadRuleFromDataSet's
        /// final root assignment write them without calling ChangeDetected.
        /// </summary>
        private String _title;
        private String _description;
        private Boolean _isEnabled;
        private Boolean _exclusive;

        private QueryTree _rootQuery;
        /// <summary>
        /// Starts empty rather than null, so TargetGroups can be enumerated on a fresh model.
        /// </summary>
        private List<TargetGroup> _targetGroups = new List<TargetGroup>();

        /// <summary>
        /// Public wrapper around the base method, so callers can mark the model changed after
        /// editing nested objects (query nodes, target groups) that have no change tracking of
        /// their own.
        /// </summary>
        public void ChangeDetected()
        {
            base.ChangeDetected();
        }

        public String Title
        {
            get
            {
                return _title;
            }

            set
            {
                // Change is reported before the field is written, and only when the value differs,
                // so assigning the same title leaves the model unchanged.
                if (_title != value)
                {
                    ChangeDetected();
                    _title = value;
                }
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    ChangeDetected();
                    _description = value;
                }
            }
        }

        public Boolean IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                if (_isEnabled != value)
                {
                    ChangeDetected();
                    _isEnabled = value;
                }
            }
        }

        public Boolean Exclusive
        {
            get
            {
                return _exclusive;
            }

            set
            {
                if (_exclusive != value)
                {
                    ChangeDetected();
                    _exclusive = value;
                }
            }
        }

        public QueryTree RootQuery
        {
            get
            {
                return _rootQuery;
            }

            set
            {
                // Compared by reference, not content: assigning a different tree object with
                // identical contents still counts as a change.
                if (!ReferenceEquals(_rootQuery, value))
                {
                    ChangeDetected();
                    _rootQuery = value;
                }
            }
        }

        /// <summary>
        /// Exposes the live list, so adding or removing groups through it bypasses ChangeDetected.
        /// </summary>
        public List<TargetGroup> TargetGroups => _targetGroups;

        /// <summary>
        /// Linear search by id; returns the first match, or null when no group has that id.
        /// </summary>
        public TargetGroup GetTargetGroupById(Guid id)
        {
            foreach (var targetGroup in TargetGroups)
            {
                if (targetGroup.Id == id)
                {
                    return targetGroup;
                }
            }
            return null;
        }

        protected override void LoadDataFromDatabase(AppUser currentUser)
        {
            // A model without an id is new, so it gets empty defaults instead of a database read.
            if (Id != null)
            {
                DataSet result = BOTargetGroup.GetTargetGroupAssignmentRule((Guid)Id);
                LoadRuleFromDataSet(result, currentUser);
            }
            else
            {
                Title = "";
                Description = "";
                IsEnabled = false;
                Exclusive = false;
            }
        }

        /// <summary>
        /// Expects exactly five tables (rule, target groups, group conditions, query nodes, user
        /// conditions); any other shape or a null DataSet leaves the model untouched. Rows that
        /// point at a group or query node not yet built are silently dropped.
        /// </summary>
        public void LoadRuleFromDataSet(DataSet assignmentRuleData, AppUser currentUser = null)
        {
            if ((assignmentRuleData != null) && assignmentRuleData.Tables.Count == 5)
            {
                // The rule fields are only taken from a single-row result; zero or several rows
                // keep the current values while the remaining tables are still loaded.
                if (assignmentRuleData.Tables[0].Rows.Count == 1)
                {
                    Id = CommonHelper.GetGuidNullable(assignmentRuleData.Tables[0].Rows[0]["id"]);
                    Title = assignmentRuleData.Tables[0].Rows[0]["title"].ToString();
                    Description = assignmentRuleData.Tables[0].Rows[0]["description"].ToString();
                    IsEnabled = CommonHelper.GetBool(assignmentRuleData.Tables[0].Rows[0]["isEnabled"], false);
                    Exclusive = CommonHelper.GetBool(assignmentRuleData.Tables[0].Rows[0]["exclusive"], false);
                }

                // Groups are rebuilt from scratch, so reloading never duplicates them.
                TargetGroups.Clear();
                foreach (DataRow targetGroupRow in assignmentRuleData.Tables[1].Rows)
                {
                    TargetGroup targetGroup = new TargetGroup(
                        new List<TargetGroupCondition>(),
                        CommonHelper.GetGuid(targetGroupRow["id"])
                    );
                    TargetGroups.Add(targetGroup);
                }

                foreach (DataRow targetGroupConditionRow in assignmentRuleData.Tables[2].Rows)
                {
                    // Conditions are linked to groups through group_id; a condition whose group is
                    // missing from table 1 is skipped.
                    Guid groupId = CommonHelper.GetGuid(targetGroupConditionRow["group_id"]);
                    TargetGroupCondition condition = new TargetGroupCondition(
                        CommonHelper.GetGuid(targetGroupConditionRow["id"]),
                        targetGroupConditionRow["title"].ToString(),
                        targetGroupConditionRow["fieldName"] == DBNull.Value ? null : targetGroupConditionRow["fieldName"].ToString(),
                        CommonHelper.GetInt(targetGroupConditionRow["fieldStart"]),
                        CommonHelper.GetInt(targetGroupConditionRow["fieldEnd"])
                    );
                    TargetGroup targetGroup = GetTargetGroupById(groupId);
                    if (targetGroup != null)
                    {
                        targetGroup.Conditions.Add(condition);
                    }
                }

                QueryTree root = null;
                foreach (DataRow queryRow in assignmentRuleData.Tables[3].Rows)
                {
                    // Any operator text other than "and" (in any case) becomes OR, including an
                    // empty value.
                    LogicOperator logicOperator = queryRow["logicalOperator"].ToString().ToLower() == "and" ? LogicOperator.AND : LogicOperator.OR;
                    QueryTree query = new QueryTree(new List<UserCondition>(), CommonHelper.GetGuid(queryRow["id"]), logicOperator);
                    Guid parentId = CommonHelper.GetGuid(queryRow["parent_id"]);
                    // A row whose parent_id converts to Guid.Empty is taken as the root; if
                    // several such rows appear, the last one wins.
                    if (parentId == Guid.Empty)
                    {
                        root = query;
                    }
                    else if (root != null)
                    {
                        QueryTree parent = root.GetNodeById(parentId);
                        if (parent != null)
                        {
                            // The child is created by AddChildNode from the row's id and operator
                            // rather than from the query object built above, which is used only
                            // when the row is the root.
                            parent.AddChildNode(new List<UserCondition>(), CommonHelper.GetGuid(queryRow["id"]), logicOperator);
                        }
                    }
                }

                if (root != null)
                {
                    foreach (DataRow conditionRow in assignmentRuleData.Tables[4].Rows)
                    {
                        Guid queryId = CommonHelper.GetGuid(conditionRow["query_id"]);
                        QueryTree query = root.GetNodeById(queryId);
                        if (query != null)
                        {
                            // The date format option comes from the user's settings; with no
                            // current user it is null, so date casts fall back to the default
                            // conversion.
                            int? dateOptions = currentUser?.VeldabexSettings.AdminTool.UserProperties.CustomDateAttribute.ConvertSqlDateFormatOption();
                            query.Conditions.Add(new UserCondition(
                                CommonHelper.GetGuid(conditionRow["id"]),
                                conditionRow["fieldName"].ToString(),
                                (FieldType)CommonHelper.GetInt(conditionRow["fieldType"], 0),
                                conditionRow["operator"].ToString(),
                                conditionRow["value"].ToString(),
                                CommonHelper.GetInt(conditionRow["fieldStart"]),
                                CommonHelper.GetInt(conditionRow["fieldEnd"]),
                                dateOptions
                                )
                            );
                        }
                    }
                }
                // Assigned to the field directly, so an empty query table clears the tree to null,
                // and this does not count as a change.
                _rootQuery = root;
            }
        }

        /// <summary>
        /// Requires a non-null currentUser, whose MandantId and LogAction are used throughout. All
        /// writes share one ReadCommitted transaction, so a failure anywhere rolls back the query
        /// tree, the rule and the groups together.
        /// </summary>
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            SqlConnection conn = Database.CreateConnection();
            conn.Open();
            SqlTransaction transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // The query nodes are written before the rule, because the rule row refers to the
                // root node's id and stores its generated SQL.
                SaveQuery(RootQuery, transaction);
                // Captured before the save call, which can assign a new id, so the log entry below
                // tells creation from editing correctly.
                bool isNew = Id == null;
                this.Id = BOTargetGroup.SaveTargetGroupAssignmentRule(currentUser, currentUser.MandantId, Id, Title, Description, IsEnabled, Exclusive, RootQuery?.Id, RootQuery?.GetSql(currentUser.MandantId), transaction);
                if (isNew)
                {
                    currentUser.LogAction(EnumAction.ActNewTargetGroupAssignmentRule, String.Format("Target group assignment rule '{0}' has been created.", this.Title), 0, Id);
                }
                else
                {
                    currentUser.LogAction(EnumAction.ActEditTargetGroupAssignmentRule, String.Format("Target group assignment rule '{0}' has been edited.", this.Title), 0, Id);
                }
                // Groups and their conditions are stored with 1-based positions in list order; for
                // example the second condition of the first group gets groupIndex 1 and
                // conditionIndex 2.
                int groupIndex = 1;
                foreach (TargetGroup targetGroup in TargetGroups)
                {
                    BOTargetGroup.SaveTargetGroupAssignmentTargetGroup(targetGroup.Id, (Guid)Id, groupIndex, transaction);
                    int conditionIndex = 1;

                    foreach (TargetGroupCondition condition in targetGroup.Conditions)
                    {
                        BOTargetGroup.SaveTargetGroupAssignmentTargetGroupCondition(targetGroup.Id, condition, conditionIndex, transaction);
                        conditionIndex++;
                    }
                    groupIndex++;
                }
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // Undo every write of this save before logging and rethrowing, so callers still
                // see the failure.
                transaction.Rollback();
                String msg = String.Format("Exception during TG rule '{0}', id='{1}' save transaction.", Title, Id);
                log.Error(msg, ex);
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, releasing the transaction and connection in
                // either case.
                transaction.Dispose();
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Writes the tree depth-first, parent before children, each node with its parent id looked
        /// up from RootQuery; conditions get 1-based positions. A null node ends the recursion.
        /// </summary>
        private void SaveQuery(QueryTree query, SqlTransaction sqlTransaction)
        {
            if (query == null)
            {
                return;
            }
            QueryTree parent = query.GetParentNode(this.RootQuery);
            // The root has no parent, so its parentId stays null.
            Guid? parentId = null;
            if (parent != null)
            {
                parentId = parent.Id;
            }
            BOTargetGroup.SaveTargetGroupAssignmentQuery(query.Id, parentId, query.LogicOperator.ToString(), sqlTransaction);
            int conditionIndex = 1;
            foreach (UserCondition condition in query.Conditions)
            {
                BOTargetGroup.SaveTargetGroupAssignmentUserCondition(query.Id, condition, conditionIndex, sqlTransaction);
                conditionIndex++;
            }
            foreach (QueryTree aQuery in query.Children)
            {
                SaveQuery(aQuery, sqlTransaction);
            }
        }

        /// <summary>
        /// Maps a field name (any case) to its type. Built-in names use the fixed table. Names of
        /// the form customattributeN read the mandator's per-attribute flag lists at index N-1 and
        /// check Boolean, Date and Number in that order, then String if the attribute exists in the
        /// visible list. Anything else is Unknown.
        /// </summary>
        public static FieldType GetFieldType(Mandator mandator, string fieldName)
        {
            string lower = fieldName.ToLower();
            switch (lower)
            {
                case "vorname":
                case "nachname":
                case "descusercn":
                case "division":
                case "office":
                case "email":
                case "companyad":
                case "region":
                case "businessunit":
                case "registernumber":
                case "employeeid":
                    return FieldType.String;
                case "accountexpireson":
                case "userstatusstart":
                    return FieldType.Date;
                case "securityid":
                case "organisationunitrole":
                case "userstatus":
                case "gender":
                    return FieldType.Number;
                case "blocked":
                case "hasiddinitialqualification":
                    return FieldType.Boolean;
                case "targetgroup":
                    return FieldType.Assignment;
                case "codekey":
                    return FieldType.String;
            }
            if (fieldName.ToLower().StartsWith("customattribute"))
            {
                // For example "CustomAttribute3" gives num 3, so the flags at index 2 of each list
                // decide the type.
                int num = CommonHelper.GetInt(fieldName.Substring("customattribute".Length), 0);
                // A list shorter than num falls through to the next check instead of being
                // indexed.
                if (mandator.CustomExtendedUserDataIsBoolean.Count >= num && mandator.CustomExtendedUserDataIsBoolean[num - 1] == "1")
                {
                    return FieldType.Boolean;
                }
                if (mandator.CustomExtendedUserDataIsDate.Count >= num && mandator.CustomExtendedUserDataIsDate[num - 1] == "1")
                {
                    return FieldType.Date;
                }
                if (mandator.CustomExtendedUserDataIsNumeric.Count >= num && mandator.CustomExtendedUserDataIsNumeric[num - 1] == "1")
                {
                    return FieldType.Number;
                }
                if (mandator.CustomExtendedUserDataIsVisible.Count >= num)
                {
                    return FieldType.String;
                }
            }
            return FieldType.Unknown;
        }

        /// <summary>
        /// Runs the rule's generated SQL through the preview query to see whether the database
        /// accepts it. Any exception, including a null RootQuery, is logged at debug level and
        /// reported as false instead of being thrown.
        /// </summary>
        public bool CheckQuery(Guid mandatorId)
        {
            try
            {
                int count = 0;
                BOTargetGroup.GetTargetGroupAssignmentRulePreview(mandatorId, RootQuery.GetSql(mandatorId), null, null, null, null, null, true, 1, 1, ref count);
                return true;
            }
            catch (Exception e)
            {
                log.Debug(e);
                return false;
            }
        }

        /// <summary>
        /// A rule is only valid with at least one target group, each group having at least one
        /// condition, and each condition having a non-blank title or field name.
        /// </summary>
        public bool IsTargetGroupValid()
        {
            if (this.TargetGroups.Count == 0)
            {
                return false;
            }
            foreach (TargetGroup targetGroup in this.TargetGroups)
            {
                if(targetGroup.Conditions.Count == 0)
                {
                    return false;
                }
                foreach(TargetGroupCondition condition in targetGroup.Conditions)
                {
                    if (String.IsNullOrWhiteSpace(condition.Title) && String.IsNullOrWhiteSpace(condition.FieldName)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copy constructor; it copies content via Update but does not set Id here.
        /// </summary>
        public AssignmentRuleModel(AssignmentRuleModel that)
        {
            Update(that);
        }

        /// <summary>
        /// Overwrites this model's content with deep copies of the other's query tree and groups,
        /// so later edits to either side stay separate. Fields are written directly, so no change
        /// is reported. If the source has no query tree, the current one is kept rather than
        /// cleared.
        /// </summary>
        public void Update(AssignmentRuleModel that)
        {
            this._title = that.Title;
            this._description = that.Description;
            this._isEnabled = that.IsEnabled;
            this._exclusive = that.Exclusive;
            if(that.RootQuery != null)
            {
                this._rootQuery = that.RootQuery.Clone() as QueryTree;
            }
            this._targetGroups = new List<TargetGroup>();
            foreach (TargetGroup tg in that.TargetGroups)
            {
                _targetGroups.Add(tg.Clone() as TargetGroup);
            }
        }

        /// <summary>
        /// Returns a deep copy built by the copy constructor.
        /// </summary>
        public Object Clone()
        {
            return new AssignmentRuleModel(this);
        }

        public AssignmentRuleModel()
        {
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(AssignmentRuleModel));

        /// <summary>
        /// Title exposed under the name ITitledModel uses.
        /// </summary>
        public string ModelTitle => Title;
    }
}
