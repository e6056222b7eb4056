using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Deletion.Interfaces;

namespace Veldabex.BizObjects.Deletion.EntryActions
{
    /// <summary>
    /// Deletes the entries of a table that match all conditions.
    /// </summary>
    [ComVisible(true)]
    public class DeleteTableEntryAction : IEntryAction<string>
    {
        private readonly string _tableName;
        private readonly Dictionary<string, string> _columnValues;
        private readonly List<string> _additionalConditions;

        /// <param name="tableName">table to delete from</param>
        /// <param name="columnValues">column name and the value (parameter or literal) it must have</param>
        /// <param name="additionalConditions">further SQL conditions</param>
        public DeleteTableEntryAction(string tableName, Dictionary<string, string> columnValues, List<string> additionalConditions = null)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            _tableName = tableName;
            _columnValues = columnValues ?? new Dictionary<string, string>();
            _additionalConditions = additionalConditions ?? new List<string>();
        }

        public string GetCommand()
        {
            return string.Format("DELETE FROM {0}{1}WHERE {2};",
                SqlConditions.Column(_tableName), Environment.NewLine, SqlConditions.Where(_columnValues, _additionalConditions));
        }

        public override string ToString()
        {
            return GetCommand();
        }
    }
}
