using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Deletion.Interfaces;

namespace Veldabex.BizObjects.Deletion.EntryActions
{
    /// <summary>
    /// Pre-deletion (or restore) of the entries of a table: the entries that match all conditions
    /// are handed to another user by setting their user column to the given user (e.g. the archived user).
    /// </summary>
    [ComVisible(true)]
    public class PreDeleteTableEntryAction : IEntryAction<string>
    {
        private readonly string _tableName;
        private readonly string _userColumn;
        private readonly string _newUserValue;
        private readonly Dictionary<string, string> _columnValues;
        private readonly List<string> _additionalConditions;

        /// <param name="tableName">table of the entries</param>
        /// <param name="userColumn">column holding the user of an entry</param>
        /// <param name="newUserValue">the new user (parameter, e.g. "@user_id")</param>
        /// <param name="columnValues">column name and the value (parameter or literal) it must have</param>
        /// <param name="additionalConditions">further SQL conditions</param>
        public PreDeleteTableEntryAction(string tableName, string userColumn, string newUserValue, Dictionary<string, string> columnValues, List<string> additionalConditions = null)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (string.IsNullOrEmpty(userColumn))
                throw new ArgumentNullException("userColumn");
            if (string.IsNullOrEmpty(newUserValue))
                throw new ArgumentNullException("newUserValue");
            _tableName = tableName;
            _userColumn = userColumn;
            _newUserValue = newUserValue;
            _columnValues = columnValues ?? new Dictionary<string, string>();
            _additionalConditions = additionalConditions ?? new List<string>();
        }

        public string GetCommand()
        {
            return string.Format("UPDATE {0}{1}SET {2} = {3}{1}WHERE {4};",
                SqlConditions.Column(_tableName), Environment.NewLine, SqlConditions.Column(_userColumn), _newUserValue,
                SqlConditions.Where(_columnValues, _additionalConditions));
        }

        public override string ToString()
        {
            return GetCommand();
        }
    }
}
