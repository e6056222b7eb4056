using System;
using System.Data;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// The type of a report parameter: its data type and, for a drop down list, the query of the values.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class ReportParameterType
	{
		/// <summary>Length of the string parameters (nvarchar).</summary>
		private const int StringLength = 4000;

		/// <summary>
		/// A built-in type (no database row), named after its data type.
		/// </summary>
		public ReportParameterType(BOReports.ParameterType type)
		{
			Type = type;
			Name = type.ToString();
		}

		/// <summary>
		/// A type of the database (columns typeName, type, query; missing ones stay empty).
		/// </summary>
		public ReportParameterType(DataRow row)
			: this(GetParameterType(row))
		{
			if (Has(row, "typeName"))
				Name = row["typeName"].ToString();
			if (Has(row, "query"))
				Query = row["query"].ToString();
		}

		public string Name { get; private set; }

		public BOReports.ParameterType Type { get; private set; }

		/// <summary>Query of the values of a drop down list type; null for the other types.</summary>
		public string Query { get; private set; }

		/// <summary>
		/// The .NET type of a (single) value of the type.
		/// </summary>
		public Type SystemType
		{
			get
			{
				switch (Type)
				{
					case BOReports.ParameterType.Integer:
					case BOReports.ParameterType.IntegerDDL:
					case BOReports.ParameterType.TargetGroup:
					case BOReports.ParameterType.User:
						return typeof(int);
					case BOReports.ParameterType.Float:
						return typeof(double);
					case BOReports.ParameterType.Date:
					case BOReports.ParameterType.DateRange:
						return typeof(DateTime);
					case BOReports.ParameterType.Guid:
					case BOReports.ParameterType.GuidDDL:
					case BOReports.ParameterType.Mandator:
					case BOReports.ParameterType.EduOffer:
					case BOReports.ParameterType.Module:
					case BOReports.ParameterType.Theme:
					case BOReports.ParameterType.Test:
					case BOReports.ParameterType.Training:
					case BOReports.ParameterType.OrgUnit:
						return typeof(Guid);
					default:
						return typeof(string);
				}
			}
		}

		/// <summary>
		/// The SQL type of a (single) value of the type.
		/// </summary>
		public SqlDbType GetDBType()
		{
			Type systemType = SystemType;
			if (systemType == typeof(int))
				return SqlDbType.Int;
			if (systemType == typeof(double))
				return SqlDbType.Float;
			if (systemType == typeof(DateTime))
				return SqlDbType.DateTime;
			if (systemType == typeof(Guid))
				return SqlDbType.UniqueIdentifier;
			return SqlDbType.NVarChar;
		}

		/// <summary>
		/// The length of the SQL type: the length of strings, 0 for the types with a fixed length.
		/// </summary>
		public int GetLength()
		{
			return GetDBType() == SqlDbType.NVarChar ? StringLength : 0;
		}

		private static BOReports.ParameterType GetParameterType(DataRow row)
		{
			return Has(row, "type") ? (BOReports.ParameterType)Convert.ToInt32(row["type"]) : BOReports.ParameterType.String;
		}

		private static bool Has(DataRow row, string column)
		{
			return row != null && row.Table.Columns.Contains(column) && !row.IsNull(column);
		}
	}
}
