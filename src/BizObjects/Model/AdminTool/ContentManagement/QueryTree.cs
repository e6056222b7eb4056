/*
 * Holds a tree of user conditions joined by a logic operator and turns it into a parenthesized SQL
 * WHERE fragment. Each node keeps its own condition list and an ordered list of child nodes. Nodes
 * and conditions are found by Guid through depth-first searches that stop at the first match.
 * GetSql recurses through the children, joining each node's conditions and child fragments with
 * that node's operator. Copy construction and Clone rebuild the whole subtree with fresh node ids,
 * so a lookup by id in a copy never matches a node of its source.
 */
using System;
using System.Collections.Generic;
using Veldabex.Utils;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable()]
    public class QueryTree : ICloneable
    {

        #region Member

        /// <summary>
        /// Identity used by GetNodeById and GetParentNode; it is only set at construction and has
        /// no setter.
        /// </summary>
        Guid _id;
        /// <summary>
        /// Joins this node's conditions and child fragments in GetSql, where its string form is
        /// written verbatim between them.
        /// </summary>
        LogicOperator _logicOperator;
        List<UserCondition> _conditions;
        /// <summary>
        /// Children keep insertion order, which is also the order their SQL fragments appear in
        /// GetSql.
        /// </summary>
        LinkedList<QueryTree> _children;

        #endregion




        #region Properties

        public Guid Id
        {
            get { return _id; }
        }

        public LogicOperator LogicOperator
        {
            get { return _logicOperator; }
            set { _logicOperator = value; }
        }

        public List<UserCondition> Conditions
        {
            get { return _conditions; }
        }

        public LinkedList<QueryTree> Children
        {
            get { return _children; }
        }

        #endregion


        #region Constructor
        /// <summary>
        /// Starts an empty node with a fresh id; the logic operator keeps its enum default.
        /// </summary>
        private QueryTree()
        {
            _conditions = new List<UserCondition>();
            _id = Guid.NewGuid();
            _children = new LinkedList<QueryTree>();
        }


        /// <summary>
        /// Keeps the caller's list object itself, so later changes to that list show up in this
        /// node, and the reverse.
        /// </summary>
        public QueryTree(List<UserCondition> conditions,Guid id, LogicOperator logicOperator)
        {
            _conditions = conditions;
            _id = id;
            _logicOperator = logicOperator;
            _children = new LinkedList<QueryTree>();

        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Appends at the end; adding the same node object twice makes GetSql emit its fragment
        /// twice.
        /// </summary>
        public void AddChildNode(QueryTree node)
        {
            _children.AddLast(node);
        }

        public void AddChildNode(List<UserCondition> conditions, Guid id, LogicOperator logicOperator)
        {
            _children.AddLast(new QueryTree(conditions, id, logicOperator));
        }

        #endregion


        /// <summary>
        /// Gibt einen Node anhand seiner Id zurück, oder null wenn nicht gefunden.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public QueryTree GetNodeById(Guid nodeId)
        {

            // Pre-order depth-first search: this node first, then each child subtree in order, and
            // the first match wins.
            if (nodeId == this.Id) return this;

            foreach (QueryTree node in this.Children)
            {
                var res = node.GetNodeById(nodeId);
                if (res != null) return res;
            }

            return null;

        }

        /// <summary>
        /// Gibt die Parentnodeanhand einer Node zurück, oder null wenn nicht gefunden.
        /// </summary>
        /// <param name="root">Root Knoten des Baums</param>
        /// <returns></returns>
        public QueryTree GetParentNode(QueryTree root)
        {
            // Called on the node whose parent is wanted, with the tree root passed in; asking for
            // the parent of the root yields null.
            if (root.Id.Equals (this.Id))
                return null;

            // All direct children of the current root are checked before any deeper level, then
            // each child subtree is searched with that child as the new root.
            foreach (var child in root.Children)
            {
                if (child.Id.Equals(this.Id))
                    return root;
            }

            foreach (var child in root.Children)
            {
                var res = this.GetParentNode(child);
                if (res != null) return res;
            }

            return null;

        }

        /// <summary>
        /// Gibt die QueryTree anhand einer Condition zurück
        /// </summary>
        /// <param name="conditionId">Id der Condition</param>
        /// <returns></returns>
        public QueryTree GetQueryByConditionId(Guid conditionId)
        {
            // Searches this node's own conditions first, then recurses into the children in order,
            // returning the node that owns the first matching condition.
            foreach (var condition in this.Conditions)
            {
                if (condition.Id == conditionId)
                    return this;
            }

            foreach (var child in this.Children)
            {
                var query = child.GetQueryByConditionId(conditionId);
                if (query != null) return query;
            }

            return null;
        }

        /// <summary>
        /// Gibt die UserCondition anhand ihrer Id zurück.
        /// </summary>
        /// <param name="conditionId">Id der UserCondition</param>
        /// <returns></returns>
        public UserCondition GetConditionById(Guid conditionId)
        {
            // Looks only at this node's conditions, not at its children; GetQueryByConditionId
            // finds the owning node first when the whole tree must be searched.
            foreach (var condition in this.Conditions)
            {
                if (condition.Id == conditionId) return condition;

            }
            return null;
        }

        /// <summary>
        /// Löscht die UserCondition anhand der Id.
        /// </summary>
        /// <param name="conditionId">Zu löschende conditionId</param>
        /// <returns></returns>
        public bool RemoveConditionById(Guid conditionId)
        {
            // Removal, like the lookup, is limited to this node; false means no condition with
            // that id is held here.
            var condition = GetConditionById(conditionId);

            if (condition == null)
                return false;
            else
                return Conditions.Remove(condition);
        }

        #region Transform to SQL
        public string GetSql(Guid mandatorId)
        {

            // The result starts as "(", so a node with no conditions and no children returns "()".
            // Comparing against "(" is how later steps tell whether a term was already written and
            // a separator is needed.
            var sql = "(";

            foreach (UserCondition userCondition in Conditions)
            {
                // Snapshot taken before the separator is added, so a skipped condition can roll
                // back both the separator and its term.
                var sqlBefore = sql;
                if (sql != "(")
                    sql += string.Format (" {0} ", LogicOperator.ToString());

                var fieldName = userCondition.FieldTypeCastQuery;
                // Operators are compared after trimming and lowercasing, so " Like " becomes
                // "like". Field names are compared exactly as given, except in the targetgroup
                // check.
                var condition = userCondition.ConditionOperator.Trim().ToLower();
                var val = EscapeSqlValue(userCondition.Value);
                // The quote goes only around values; when ValueQuotesRequired is false, values are
                // inserted bare.
                var quote = userCondition.ValueQuotesRequired ? "'" : "";

                // Assignment fields become exists or not exists subqueries against the target
                // group tables and never reach the generic comparison code below.
                if (userCondition.FieldType == FieldType.Assignment)
                {
                    if (fieldName.ToLower() != "targetgroup") { sql = sqlBefore; continue; } //filtert derzeit nur nach Zielgruppen!

                    switch (condition)
                    {
                        case "like":
                            sql += string.Format("exists(select * from tblUsersTargetGroups where intUserCn=UserCn and targetGroup_id in (select id from tblTargetGroups where title like {1}{0}{1}))"
                                , val, quote);
                            break;

                        case "not like":
                            sql += string.Format("not exists(select * from tblUsersTargetGroups where intUserCn=UserCn and targetGroup_id in (select id from tblTargetGroups where title like {1}{0}{1}))"
                                , val, quote);
                            break;

                        case "is empty":
                            sql += "not exists(select * from tblUsersTargetGroups inner join tblTargetGroups ON id = targetGroup_id where intUserCn=UserCn and defaultforlibrary != 1)";
                            break;

                        case "is not empty":
                            sql += "exists(select * from tblUsersTargetGroups inner join tblTargetGroups ON id = targetGroup_id where intUserCn=UserCn and defaultforlibrary != 1)";
                            break;

                        // Any other operator on an assignment field drops the term.
                        default:
                            sql = sqlBefore;
                            break;
                    }
                    continue;
                }

                // Both like and not like wrap the value in percent signs for substring matching;
                // for example, the value ab becomes %ab%.
                if (condition.Contains("like"))
                    val = string.Format("%{0}%", EscapeSqlValue(userCondition.Value));

                // With FieldStart 3 and FieldEnd 5, the field becomes substring(field,3,3); with
                // only FieldStart 3, it becomes substring(field,3).
                if (userCondition.FieldStart != null)
                {
                    if (userCondition.FieldEnd != null)
                        fieldName =
                            string.Format("substring({0},{1},{2})", fieldName, userCondition.FieldStart,
                                userCondition.FieldEnd - userCondition.FieldStart + 1);
                    else
                        fieldName =
                            string.Format("substring({0},{1})", fieldName, userCondition.FieldStart);
                }


                // Any operator containing empty takes this branch. Only the exact "is empty" form
                // tests for emptiness, and every other form tests for non-emptiness.
                if (condition.Contains("empty"))
                {
                    // The empty value is a database function result for codekey, the quoted empty
                    // Guid for Guid fields, and '' otherwise.
                    var emptyForQuery = userCondition.FieldName == "codekey" ? 
                        string.Format("dbo.fn_GetOUnotAssigned('{0}')", mandatorId) :
                        userCondition.FieldType == FieldType.Guid ? "'" + Guid.Empty.ToString() + "'"
                            : "''";

                    // For codekey, the test is made on organisationunit_id, not on the codekey
                    // column.
                    if (userCondition.FieldName == "codekey")
                    {
                        if (userCondition.ConditionOperator.Trim().ToLower() == "is empty")
                        {
                            sql += string.Format("(organisationunit_id is null OR organisationunit_id = {0})", emptyForQuery);
                        }
                        else
                        {
                            sql += string.Format("(organisationunit_id is not null AND organisationunit_id <> {0})", emptyForQuery);
                        }
                    }
                    else if (userCondition.ConditionOperator.Trim().ToLower() == "is empty")
                        sql += string.Format("({0} is null OR {0} = {1})", fieldName, emptyForQuery);
                    else
                        sql += string.Format("({0} is not null AND {0} <> {1})", fieldName, emptyForQuery);
                }
                else if (userCondition.FieldName == "codekey")
                {
                    // Like on codekey calls the org-unit function with the escaped raw value, not
                    // the percent-wrapped one; not like also lands here because it contains like.
                    if (condition.Contains("like"))
                    {
                        sql += string.Format("dbo.fn_BelowOrgUnitCodekey(codekey,'{0}', '{1}')=1", EscapeSqlValue(userCondition.Value), mandatorId);
                    }
                    else if (condition == "<>" || condition == "=")
                    {
                        // Only = and <> compare codekey directly; any other operator drops the
                        // term through the snapshot.
                        sql += string.Format("{0} {1} {3}{2}{3}", fieldName, condition, val, quote);

                    }
                    else
                        sql = sqlBefore;

                }
                else if (condition == "<>" || condition == "not like")
                {
                    // Nulls are counted as differing, giving (f is null OR f <> 'x'), because a
                    // plain SQL comparison with null would leave those rows out.
                    sql += string.Format("({0} is null OR {0} {1} {3}{2}{3})", fieldName, condition, val, quote);
                }
                else
                {
                    // Remaining operators such as = or > are written as field, operator and value,
                    // in that order.
                    sql += string.Format("{0} {1} {3}{2}{3}", fieldName, condition, val, quote);
                }
            }

            // Each child's fragment follows this node's conditions and is joined with this node's
            // operator. For example, AND conditions a and b with one OR child holding c and d give
            // (a AND b AND (c OR d)).
            foreach (QueryTree node in Children)
            {
                if (sql != "(")
                    sql += string.Format(" {0} ", LogicOperator.ToString());
                sql += node.GetSql(mandatorId);
            }

            return sql + ")";

        }

        /// <summary>
        /// Verdoppelt einfache Anführungszeichen eines Wertes für die Verwendung im SQL-Statement.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        static string EscapeSqlValue(string value)
        {
            // Doubles single quotes, so O'Neil becomes O''Neil; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Gibt das nächste SQL-Stament zurück
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
       static string GetSubQuery(string query)
       {

           // Returns the prefix of query whose parentheses balance, counting its first character
           // as an opening one; for example, (a(b))c gives (a(b)). An empty string throws on
           // query[0].
           var subquery = string.Empty;

           subquery += query [0];

         for (int i = 1, parentCount = 1; parentCount > 0 && i < query.Length; i++)
            {
                subquery += query[i];
                if (query[i] == '(')
                    parentCount++;
                if (query[i] == ')')
                    parentCount--;
            }
         return subquery;
        }

       #endregion

         #region Copy Constructor
        public QueryTree(QueryTree that)
        {
            // The copy gets a new id, so it is never found by id inside the source tree.
            this._id = Guid.NewGuid();
            this._logicOperator = that.LogicOperator;
            this._conditions = new List<UserCondition>();
            this._children = new LinkedList<QueryTree>();

            foreach (var item in that.Conditions)
            {
                this._conditions.Add(item.Clone() as UserCondition);
            }

            foreach (var item in that.Children)
            {
                // Children are cloned recursively through Clone, so every node in the copied
                // subtree also gets a new id.
                this._children.AddLast(item.Clone() as QueryTree);
            }
           
        }
        #endregion

        #region Implementation of IClonable
        ///<summary>
        ///Creates a deep copy of this <see cref="QueryTree" /> object.
        ///</summary>
        ///<returns>
        ///Deep copy of the <see cref="QueryTree" /> object.
        ///</returns>
        public object Clone()
        {
            return new QueryTree(this);
        }
        #endregion
    }
}
