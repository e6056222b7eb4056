/*
 * Turns .NET collections into SQL Server table-valued parameters by first building a one- or
 * two-column DataTable. The table type name is chosen by element type or supplied by the caller.
 * The same tables feed Dapper through DapperParam, which derives a schema-qualified type name from
 * the runtime type of the values. The file also holds LIKE-pattern helpers, which split a "city
 * street" input and wrap each part in % wildcards. ExtractDataRows and GetColumnValue read results
 * shaped like the return code and DataSet pair from DbAccess.GetDataSetRows.
 */
using System.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;

namespace Veldabex.DataAccess
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class DbUtil
    {
        /// <summary>
        /// Keyed by exact type, so a lookup with typeof(int[]) finds nothing, even though
        /// GetUserDefinedType accepts arrays.
        /// </summary>
        public static Dictionary<Type, string> UserDefinedTypeMapping = new Dictionary<Type, string>
        {
            { typeof(IEnumerable<int>), "dbo.typeIntList" },
            { typeof(List<int>), "dbo.typeIntList" },
            { typeof(IEnumerable<Guid>), "dbo.typeGuidList" },
            { typeof(List<Guid>), "dbo.typeGuidList" },
        };
        /// <summary>
        /// Tests the runtime type of the instance, so arrays, lists and any other int or Guid
        /// sequence match. A null instance matches neither test and throws. The exception message
        /// reports the static type T.
        /// </summary>
        public static string GetUserDefinedType<T>(T someInstance)
        {
            if (someInstance is IEnumerable<int>)
            { return "dbo.typeIntList"; }
            else if(someInstance is IEnumerable<Guid>)
            { return "dbo.typeGuidList"; }

            throw new ArgumentOutOfRangeException("someInstance", "No DB user defined type for type " + typeof(T).FullName);
        }
        /// <summary>
        /// Types table: Guids
        /// </summary>
        public static SqlParameter Param(string parameterName, IEnumerable<Guid> values)
        {
            // One Guid column named "id". The type name carries no schema prefix.
            return new SqlParameter(parameterName, ConvertToDataTable(values, "id"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "typeGuidList"
            };
        }

        /// <summary>
        /// Types table: KeyValue string, string
        /// </summary>
        public static SqlParameter Param(string parameterName, IEnumerable<KeyValuePair<string, string>> values)
        {
            // Two string columns named key and value. Their order must match the server type,
            // because table-valued parameter columns are matched by position.
            return new SqlParameter(parameterName, ConvertPairsToDataTable(values, "key", "value"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "typeKeyValuePairs"
            };
        }

        /// <summary>
        /// Types table: Ints
        /// </summary>
        public static SqlParameter Param(string parameterName, IEnumerable<int> values)
        {
            return new SqlParameter(parameterName, ConvertToDataTable(values, "id"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "typeIntList"
            };
        }

        /// <summary>
        /// Types table: KeyValue Guid, Guid
        /// </summary>
        public static SqlParameter Param(string parameterName, Dictionary<Guid, Guid> values)
        {
            // Dictionary keys are unique, so the key column never holds duplicates.
            return new SqlParameter(parameterName, ConvertPairsToDataTable(values.ToList(), "key", "value"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "typeGuidKeyValuePairs"
            };
        }

        /// <summary>
        /// The typeName parameter lets the same Guid-to-int pair layout target a different server
        /// table type.
        /// </summary>
        public static SqlParameter Param(string parameterName, IEnumerable<KeyValuePair<Guid, int>> values, string typeName = "typeGuidSortedList")
        {
            return new SqlParameter(parameterName, ConvertPairsToDataTable(values.ToList(), "key", "value"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = typeName
            };
        }

        /// <summary>
        /// The table is passed as is, so its column order and types must already match the named
        /// server type.
        /// </summary>
        public static SqlParameter Param(string parameterName, DataTable values, string typeName)
        {
            return new SqlParameter(parameterName, values)
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = typeName
            };
        }

        /// <summary>
        /// A null input gives (null, null). An underscore becomes "[_]" so LIKE matches it
        /// literally, unless the text already contains "[_]". The first word becomes the city part,
        /// and the rest, with spaces turned into %, becomes the street part. For example,
        /// "Springfield Main Street" gives ("%Springfield%", "%Main%Street%"). A single word gives
        /// a null street.
        /// </summary>
        public static Tuple<string, string> SplitSeachPattern(this string searchPattern, bool makeWildOrEmptyNull = true)
        {
            if (searchPattern == null)
            {
                return new Tuple<string, string>(null, null);

            }
            if (searchPattern.Contains("_") && !searchPattern.Contains("[_]"))
            {
                searchPattern = searchPattern.Replace("_", "[_]");
            }
            var cityAndStreet = searchPattern.Split(new char[] { ' ' }, 2);
            var cityPart = WildcardSearch(cityAndStreet[0], makeWildOrEmptyNull);
            var streetPart = cityAndStreet.Length == 2 ? WildcardSearch(cityAndStreet[1].Replace(" ", "%"), makeWildOrEmptyNull) : null;
            return new Tuple<string, string>(cityPart, streetPart);
        }

        /// <summary>
        /// "abc" becomes "%abc%", or "abc%" when wildcardStart is false. An existing leading or
        /// trailing % is not doubled. When makeWildOrEmptyNull is true, a result of "%" or an empty
        /// string becomes null. When it is false, an empty term becomes "%" if either wildcard flag
        /// is set.
        /// </summary>
        public static string WildcardSearch(string searchTerm, bool makeWildOrEmptyNull = true, bool wildcardStart = true, bool wildcardEnd = true)
        {
            if (string.IsNullOrEmpty(searchTerm))
            {
                if (!makeWildOrEmptyNull && (wildcardStart || wildcardEnd))
                {
                    return "%";
                }
            }
            else
            {
                if (wildcardStart && !searchTerm.StartsWith("%")) {
                    searchTerm = string.Format("%{0}", searchTerm);
                }
                if (wildcardEnd && !searchTerm.EndsWith("%"))
                {
                    searchTerm = string.Format("{0}%", searchTerm);
                }
                    

            }
            return makeWildOrEmptyNull && (searchTerm == "%" || searchTerm == "")
                ? null
                : searchTerm;
        }

        /// <summary>
        /// Types table: Strings
        /// </summary>
        public static SqlParameter Param(string parameterName, IEnumerable<string> values)
        {
            // One string column named "text".
            return new SqlParameter(parameterName, ConvertToDataTable(values, "text"))
            {
                SqlDbType = SqlDbType.Structured,
                TypeName = "typeStringList"
            };
        }

        /// <summary>
        /// Returns null for a non-zero return code, a null DataSet or one with no tables. Because
        /// GetDataSetRows maps a null return value to -1, that case also gives null. Otherwise it
        /// returns the rows of the first table, which may be an empty list.
        /// </summary>
        public static List<DataRow> ExtractDataRows(this DataSet data, int returnCode)
        {
            if (returnCode != 0 || data == null || data.Tables.Count == 0) { return null; }
            return data.Tables[0].AsEnumerable().ToList();
        }

        /// <summary>
        /// Uses a plain cast without conversion. A missing column, a DBNull cell or an exact-type
        /// mismatch, such as reading a boxed int as long, all return defaultValue.
        /// </summary>
        public static T GetColumnValue<T>(this DataRow row, string columnName, T defaultValue = default(T))
        {
            try { return (T)row[columnName]; }
            catch { return defaultValue; }
        }

        /// <summary>
        /// Builds a single column typed T. A null sequence gives an empty table that still has the
        /// column.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(this IEnumerable<T> values, string columnName = "value")
        {
            var table = new DataTable();
            table.Columns.Add(new DataColumn(columnName, typeof(T)));
            if (values != null)
            {
                foreach (var value in values)
                {
                    var row = table.NewRow();
                    row[columnName] = value;
                    table.Rows.Add(row);
                }
            }
            return table;
        }

        /// <summary>
        /// The key and value columns are typed TKey and TValue and added in that order. A null
        /// sequence gives an empty two-column table.
        /// </summary>
        public static DataTable ConvertPairsToDataTable<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> values, string keyColumnName = "key", string valueColumnName = "value")
        {
            var table = new DataTable();
            table.Columns.Add(new DataColumn(keyColumnName, typeof(TKey)));
            table.Columns.Add(new DataColumn(valueColumnName, typeof(TValue)));

            if (values != null)
            {
                foreach (var value in values)
                {
                    var row = table.NewRow();
                    row[keyColumnName] = value.Key;
                    row[valueColumnName] = value.Value;
                    table.Rows.Add(row);
                }
            }

            return table;
        }

        /// <summary>
        /// A dictionary is a sequence of key/value pairs, so it reuses the pair conversion.
        /// </summary>
        public static DataTable ConvertToDataTable<TKey, TValue>(this IDictionary<TKey, TValue> values, string keyColumnName, string valueColumnName)
        {
            return ConvertPairsToDataTable(values, keyColumnName, valueColumnName);
        }

        /// <summary>
        /// Builds an "id" column. When no type name is given, it falls back to GetUserDefinedType,
        /// so only int and Guid sequences work without one; any other element type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static SqlMapper.ICustomQueryParameter DapperParam<T>(IEnumerable<T> values, string userDefinedTypeName = null)
        {
            return ConvertToDataTable(values, "id").AsTableValuedParameter(userDefinedTypeName ?? GetUserDefinedType(values));
        }
    }
}
