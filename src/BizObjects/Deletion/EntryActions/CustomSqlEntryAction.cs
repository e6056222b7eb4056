/*
 * Wraps caller-supplied SQL lines as one entry action. Its command is the lines joined with the
 * platform newline, so the whole text runs as a single batch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Deletion.Interfaces;

namespace Veldabex.BizObjects.Deletion.EntryActions
{
    /// <summary>
    /// Executes the given SQL. The lines are joined to one statement (batch).
    /// </summary>
    [ComVisible(true)]
    public class CustomSqlEntryAction : IEntryAction<string>
    {
        private readonly List<string> _sqlLines;

        public CustomSqlEntryAction(List<string> sqlLines)
        {
            // Rejects a null or empty list. A list of empty strings still passes and yields blank
            // text.
            if (sqlLines == null || sqlLines.Count == 0)
                throw new ArgumentException("At least one line of SQL is required.", "sqlLines");
            _sqlLines = sqlLines;
        }

        public string GetCommand()
        {
            // Example: the lines "DELETE FROM a" and "DELETE FROM b" become one string with a
            // newline between them. No terminator or other separator is added.
            return string.Join(Environment.NewLine, _sqlLines);
        }

        public override string ToString()
        {
            return GetCommand();
        }
    }
}
