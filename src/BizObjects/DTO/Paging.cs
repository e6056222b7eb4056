using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DTO
{
    /// <summary>
    /// Paging of a list query: the page requested (cursor position and page size) and the total count of records found.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class Paging
    {
        /// <summary>Cursor position (first record of the page, 1 based).</summary>
        public int Position { get; set; }

        /// <summary>Records per page.</summary>
        public int PageSize { get; set; }

        /// <summary>Count of all records of the query (set by the query).</summary>
        public int TotalRecords { get; set; }
    }
}
