/*
 * Reads a user's security question and answer from the first row of a table and ignores any other
 * rows. A null or empty table leaves both null.
 */
using System;
using System.Data;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        /// <summary>
        /// The security question of a user and its answer (sp_GetUserQandA).
        /// </summary>
        [Serializable]
        public class UserQandA
        {
            public UserQandA(DataTable data)
            {
                if (data == null || data.Rows.Count == 0)
                    return;

                DataRow row = data.Rows[0];
                Question = GetString(row, "question");
                Answer = GetString(row, "answer");
            }

            public string Question { get; private set; }

            public string Answer { get; private set; }

            private static string GetString(DataRow row, string column)
            {
                // A missing column or a database NULL gives null, so partial rows load without
                // error.
                return row.Table.Columns.Contains(column) && !row.IsNull(column) ? row[column].ToString() : null;
            }
        }
    }
}
