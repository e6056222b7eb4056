/*
 * Holds who created and last modified a database object and when, filled from a DataRow whose
 * columns may be absent or NULL, and compared by value. The row constructor reads each column
 * through GetDate or GetString, which yield null for a missing column or a NULL value, so a
 * partial row gives a partly filled instance. Equals and GetHashCode use all four properties, so
 * equal instances hash alike.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Creation and modification data (date and user name) of a database object.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class ModifiedData : IEquatable<ModifiedData>
    {
        public ModifiedData()
        {
        }

        /// <summary>
        /// Reads the columns created, createdBy, modified and modifiedBy of the row (missing columns or NULL stay empty).
        /// </summary>
        public ModifiedData(DataRow row)
        {
            // A null row leaves the instance as empty as the parameterless constructor does,
            // rather than throwing.
            if (row == null)
                return;

            Created = GetDate(row, "created");
            CreatedBy = GetString(row, "createdBy");
            Modified = GetDate(row, "modified");
            ModifiedBy = GetString(row, "modifiedBy");
        }

        /// <summary>
        /// A new, empty instance.
        /// </summary>
        public static ModifiedData EmptyData
        {
            // A fresh instance on every read, so a caller changing it affects no other caller.
            get { return new ModifiedData(); }
        }

        public DateTime? Created { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Modified { get; set; }

        public string ModifiedBy { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ModifiedData);
        }

        public bool Equals(ModifiedData other)
        {
            if (other == null)
                return false;

            // Two null dates are equal, null against a value is not; the names compare ordinally
            // and case-sensitively.
            return Created == other.Created &&
                   string.Equals(CreatedBy, other.CreatedBy) &&
                   Modified == other.Modified &&
                   string.Equals(ModifiedBy, other.ModifiedBy);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                // A null DateTime? hashes to 0, like the null strings below.
                hash = hash * 23 + Created.GetHashCode();
                hash = hash * 23 + (CreatedBy != null ? CreatedBy.GetHashCode() : 0);
                hash = hash * 23 + Modified.GetHashCode();
                hash = hash * 23 + (ModifiedBy != null ? ModifiedBy.GetHashCode() : 0);
                return hash;
            }
        }

        private static DateTime? GetDate(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return null;
            // A value that is not a date, or text that does not parse as one, makes
            // Convert.ToDateTime throw.
            return Convert.ToDateTime(row[column]);
        }

        private static string GetString(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return null;
            return row[column].ToString();
        }
    }
}
