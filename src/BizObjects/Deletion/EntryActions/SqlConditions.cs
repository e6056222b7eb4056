using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.BizObjects.Deletion.EntryActions
{
    /// <summary>
    /// Builds the WHERE clause of the table entry actions.
    /// </summary>
    internal static class SqlConditions
    {
        /// <summary>
        /// "column = value" for each pair (ANDed), followed by the additional conditions (ANDed).
        /// A column starting with '@' is a parameter and is written as it is (e.g. "@isLatestStatusForSession = 1").
        /// </summary>
        public static string Where(Dictionary<string, string> columnValues, IEnumerable<string> additionalConditions)
        {
            var conditions = new List<string>();
            if (columnValues != null)
            {
                conditions.AddRange(columnValues.Select(cv => string.Format("{0} = {1}", Column(cv.Key), cv.Value)));
            }
            if (additionalConditions != null)
            {
                conditions.AddRange(additionalConditions.Where(c => !string.IsNullOrWhiteSpace(c)).Select(c => "(" + c.Trim() + ")"));
            }
            if (conditions.Count == 0)
            {
                throw new InvalidOperationException("An entry action needs at least one condition.");
            }
            return string.Join(Environment.NewLine + "  AND ", conditions);
        }

        public static string Column(string name)
        {
            if (name.StartsWith("@") || name.StartsWith("["))
                return name;
            return "[" + name + "]";
        }
    }
}
