using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// A parameter of a report: the SQL parameter of the report's command, its type and the value(s) it is executed with.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class ReportParameter
	{
		/// <summary>Suffixes of the two SQL parameters of a date range parameter.</summary>
		private const string RangeStartSuffix = "_start";
		private const string RangeEndSuffix = "_end";

		/// <summary>
		/// How the parameter is rendered on the report's page (@renderHint).
		/// </summary>
		public enum RenderHints
		{
			Default = 0
		}

		/// <summary>
		/// When the parameter's input is disabled (@disableParameter); the name is part of its resource key
		/// AdminTool.AdminReports.DisableParameter.Dynamic.{name}.
		/// </summary>
		public enum DisableParameterSetting
		{
			None = 0
		}

		/// <summary>
		/// A parameter without database row (e.g. the global parameters @current_user_id).
		/// </summary>
		public ReportParameter(string queryParameterName, string name, BOReports.ParameterType type)
		{
			QueryParameterName = queryParameterName;
			Name = name;
			Type = new ReportParameterType(type);
		}

		/// <summary>
		/// A parameter of the database (rows of sp_GetReportParameters: id, name, queryParameterName, type, typeName, query,
		/// isRequired, allowMultiSelect, disableParameter, usedByCount, defaultValue; missing columns stay empty).
		/// </summary>
		public ReportParameter(DataRow row)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			Id = Has(row, "id") ? (Guid?)CommonHelper.GetGuid(row["id"]) : null;
			Name = Has(row, "name") ? row["name"].ToString() : null;
			QueryParameterName = Has(row, "queryParameterName") ? row["queryParameterName"].ToString() : null;
			Type = new ReportParameterType(row);
			IsRequired = Has(row, "isRequired") && Convert.ToInt32(row["isRequired"]) != 0;
			AllowMultiSelect = Has(row, "allowMultiSelect") && Convert.ToInt32(row["allowMultiSelect"]) != 0;
			DisableParameter = Has(row, "disableParameter") ? (DisableParameterSetting)Convert.ToInt32(row["disableParameter"]) : DisableParameterSetting.None;
			UsedByCount = Has(row, "usedByCount") ? Convert.ToInt32(row["usedByCount"]) : 0;
			Value = Has(row, "defaultValue") ? row["defaultValue"].ToString() : null;
		}

		public Guid? Id { get; private set; }

		public string Name { get; private set; }

		/// <summary>Name of the SQL parameter (with '@'); two names separated by ',' for an organisation unit/target group parameter.</summary>
		public string QueryParameterName { get; private set; }

		/// <summary>Name of the SQL parameter of the start of a date range.</summary>
		public string QueryParameterNameRangeStart
		{
			get { return QueryParameterName + RangeStartSuffix; }
		}

		/// <summary>Name of the SQL parameter of the end of a date range.</summary>
		public string QueryParameterNameRangeEnd
		{
			get { return QueryParameterName + RangeEndSuffix; }
		}

		public ReportParameterType Type { get; private set; }

		public bool IsRequired { get; set; }

		public bool AllowMultiSelect { get; set; }

		public DisableParameterSetting DisableParameter { get; set; }

		/// <summary>Count of the reports and parameter types that use the parameter.</summary>
		public int UsedByCount { get; private set; }

		/// <summary>The value (as text; a date range as "start|end").</summary>
		public string Value { get; set; }

		/// <summary>The values of a multi select parameter (as text).</summary>
		public List<string> Values { get; set; }

		/// <summary>The values of a multi select parameter as integers (values that are no integers are left out).</summary>
		public List<int> ValuesInt
		{
			get
			{
				var result = new List<int>();
				if (Values != null)
				{
					foreach (string value in Values)
					{
						int parsed;
						if (int.TryParse(value, out parsed))
							result.Add(parsed);
					}
				}
				return result;
			}
		}

		/// <summary>The values of a multi select parameter as Guids (values that are no Guids are left out).</summary>
		public List<Guid> ValuesGuid
		{
			get
			{
				var result = new List<Guid>();
				if (Values != null)
				{
					foreach (string value in Values)
					{
						Guid parsed;
						if (Guid.TryParse(value, out parsed))
							result.Add(parsed);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// The parameters that the value query of the parameter's type uses, separated by ", " (empty if it uses none).
		/// </summary>
		public string GetDependencyList()
		{
			if (string.IsNullOrEmpty(Type.Query))
				return string.Empty;
			return string.Join(", ", BOReports.FindSQLParameters(Type.Query));
		}

		/// <summary>
		/// The parameters defined in the column "parameters" of a report (the definition of older reports):
		/// entries separated by ';' or new lines, each "queryParameterName[:type[:name]]", the type by its name or number.
		/// </summary>
		public static IList<ReportParameter> GetParameters(DataRow report)
		{
			var result = new List<ReportParameter>();
			if (report == null || !report.Table.Columns.Contains("parameters") || report.IsNull("parameters"))
				return result;

			foreach (string entry in report["parameters"].ToString().Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = entry.Split(':');
				string queryParameterName = parts[0].Trim();
				if (queryParameterName.Length == 0)
					continue;
				if (!queryParameterName.StartsWith("@"))
					queryParameterName = "@" + queryParameterName;

				BOReports.ParameterType type = parts.Length > 1 && parts[1].Trim().Length > 0
					? BOReports.ParseParameterType(parts[1].Trim())
					: BOReports.ParameterType.String;
				string name = parts.Length > 2 ? parts[2].Trim() : queryParameterName.Substring(1);

				result.Add(new ReportParameter(queryParameterName, name, type));
			}
			return result;
		}

		/// <summary>
		/// The parameters of the report with the values given as "name=value&amp;name2=value2"
		/// (name with or without '@'; the values of a multi select parameter separated by ',').
		/// </summary>
		public static IList<ReportParameter> SetParameters(DataRow report, string parameterValues)
		{
			if (report == null)
				throw new ArgumentNullException("report");

			var result = new List<ReportParameter>();
			foreach (DataRow row in BOReports.SelectReportParameters((Guid)report["id"], null).Rows)
			{
				result.Add(new ReportParameter(row));
			}

			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty(parameterValues))
			{
				foreach (string pair in parameterValues.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int separator = pair.IndexOf('=');
					string key = (separator < 0 ? pair : pair.Substring(0, separator)).Trim();
					string value = separator < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(separator + 1).Replace('+', ' '));
					values[key.TrimStart('@')] = value;
				}
			}

			foreach (ReportParameter parameter in result)
			{
				string value;
				if (parameter.QueryParameterName == null || !values.TryGetValue(parameter.QueryParameterName.TrimStart('@'), out value))
					continue;

				if (parameter.AllowMultiSelect)
				{
					parameter.Value = null;
					parameter.Values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
				}
				else
				{
					parameter.Value = value;
				}
			}
			return result;
		}

		/// <summary>
		/// Equal: the same SQL parameter with the same value(s).
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as ReportParameter;
			if (other == null)
				return false;

			return string.Equals(QueryParameterName, other.QueryParameterName, StringComparison.OrdinalIgnoreCase)
				&& Type.Type == other.Type.Type
				&& string.Equals(Value, other.Value)
				&& (Values ?? new List<string>()).SequenceEqual(other.Values ?? new List<string>());
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = QueryParameterName != null ? QueryParameterName.ToLowerInvariant().GetHashCode() : 0;
				hash = hash * 31 + (int)Type.Type;
				hash = hash * 31 + (Value != null ? Value.GetHashCode() : 0);
				return hash;
			}
		}

		private static bool Has(DataRow row, string column)
		{
			return row.Table.Columns.Contains(column) && !row.IsNull(column);
		}
	}
}
