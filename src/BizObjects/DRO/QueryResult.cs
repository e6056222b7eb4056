using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DRO
{
    /// <summary>
    /// Result of a list query: the rows of the first result table mapped to <typeparamref name="T"/>
    /// (columns to public writable properties of the same name, case insensitive) and the total count of records.
    /// </summary>
    [ComVisible(true)]
    public class QueryResult<T> where T : new()
    {
        public QueryResult(DataSet data)
            : this(data, -1)
        {
        }

        public QueryResult(DataSet data, int totalRecords)
        {
            Data = data;
            Items = data != null && data.Tables.Count > 0 ? Map(data.Tables[0]) : new List<T>();
            TotalRecords = totalRecords >= 0 ? totalRecords : Items.Count;
        }

        /// <summary>The data set returned by the query.</summary>
        public DataSet Data { get; private set; }

        /// <summary>The rows of the first table.</summary>
        public List<T> Items { get; private set; }

        /// <summary>Count of all records of the query (not only of this page).</summary>
        public int TotalRecords { get; private set; }

        private static List<T> Map(DataTable table)
        {
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToList();

            var columnProperties = new List<KeyValuePair<DataColumn, PropertyInfo>>();
            foreach (DataColumn column in table.Columns)
            {
                var property = properties.FirstOrDefault(p => string.Equals(p.Name, column.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (property != null)
                    columnProperties.Add(new KeyValuePair<DataColumn, PropertyInfo>(column, property));
            }

            var items = new List<T>(table.Rows.Count);
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var pair in columnProperties)
                {
                    object value = row[pair.Key];
                    if (value == DBNull.Value)
                        continue;
                    pair.Value.SetValue(item, ConvertValue(value, pair.Value.PropertyType), null);
                }
                items.Add(item);
            }
            return items;
        }

        private static object ConvertValue(object value, Type targetType)
        {
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (type == typeof(Guid))
                return Guid.Parse(value.ToString());
            return Convert.ChangeType(value, type);
        }
    }
}
