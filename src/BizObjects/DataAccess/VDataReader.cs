using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// Reads the rows of a command by column name, with default values for NULL.
    /// </summary>
    [ComVisible(true)]
    public class VDataReader : IDisposable
    {
        private readonly SqlDataReader _reader;
        private bool _hasRow;

        public VDataReader(SqlDataReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            _reader = reader;
        }

        /// <summary>Moves to the next row; false if there is none.</summary>
        public bool Read()
        {
            _hasRow = _reader.Read();
            return _hasRow;
        }

        /// <summary>
        /// Value of the column in the current row; <paramref name="defaultValue"/> if there is no row or the value is NULL.
        /// </summary>
        public int GetInt32(string columnName, int defaultValue)
        {
            if (!_hasRow)
                return defaultValue;
            object value = _reader[columnName];
            return value == null || value == DBNull.Value ? defaultValue : Convert.ToInt32(value);
        }

        public void Close()
        {
            _reader.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
