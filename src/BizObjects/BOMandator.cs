using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class BOMandator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BOMandator));

		/// <summary>
		/// Name of the default mandator, whose settings and configuration files are the fallback of all others.
		/// </summary>
		public const string DefaultMandatorName = "default";

		/// <summary>
		/// Sort orders of <see cref="Select"/> (value passed to the stored procedure as @sortOrder).
		/// </summary>
		public enum SortOrder
		{
			NameAsc = 0,
			NameDesc = 1,
			DescriptionAsc = 2,
			DescriptionDesc = 3,
			HostAsc = 4,
			HostDesc = 5
		}

		private static readonly ConcurrentDictionary<Guid, Mandator> _mandators = new ConcurrentDictionary<Guid, Mandator>();
		private static Guid? _defaultMandatorId;

		/// <summary>
		/// Gets the id of the mandator with the given name; throws when there is none.
		/// </summary>
		public static Guid MandantId(string name)
		{
			var parms = new List<SqlParameter> { new SqlParameter("@name", (object)name ?? DBNull.Value) };
			using (var dbAccess = new DbAccess())
			{
				object id = dbAccess.ExecuteScalar("sp_GetMandatorIdByName", parms);
				if (id == null || id == DBNull.Value)
				{
					throw new ArgumentException(string.Format("There is no mandator named '{0}'.", name), nameof(name));
				}
				return (Guid)id;
			}
		}

		/// <summary>
		/// The mandator with the given id (cached: each mandator is loaded once).
		/// </summary>
		public static Mandator GetMandator(Guid mandatorId)
		{
			return _mandators.GetOrAdd(mandatorId, id => new Mandator(id));
		}

		/// <summary>
		/// The mandator named <see cref="DefaultMandatorName"/>.
		/// </summary>
		public static Mandator DefaultMandator
		{
			get
			{
				if (_defaultMandatorId == null)
				{
					_defaultMandatorId = MandantId(DefaultMandatorName);
				}
				return GetMandator(_defaultMandatorId.Value);
			}
		}

		/// <summary>
		/// The mandator with the given name, or a failed result when there is none.
		/// </summary>
		public static Result<Mandator> GetMandatorByName(string mandatorName)
		{
			if (string.IsNullOrWhiteSpace(mandatorName))
			{
				return Result.Fail<Mandator>("No mandator name given.");
			}
			try
			{
				return Result.Ok(GetMandator(MandantId(mandatorName)));
			}
			catch (ArgumentException ex)
			{
				return Result.Fail<Mandator>(ex.Message);
			}
			catch (SqlException ex)
			{
				log.Error(string.Format("Loading mandator '{0}' failed", mandatorName), ex);
				return Result.Fail<Mandator>("SqlException");
			}
		}

		/// <summary>
		/// Forgets the cached mandators, so that the next <see cref="GetMandator"/> reloads them.
		/// </summary>
		public static void ClearCache()
		{
			_mandators.Clear();
			_defaultMandatorId = null;
		}

		/// <summary>
		/// The mandator's own data (name, description, host, educationProvider, companyId, certificatePassword,
		/// logicallyDeletionDate, created/modified data); null when there is no such mandator.
		/// </summary>
		public static DataRow MandantInfo(Guid mandatorId)
		{
			var parms = new List<SqlParameter> { new SqlParameter("@mandator_id", mandatorId) };
			using (var dbAccess = new DbAccess())
			{
				DataSet ds = dbAccess.GetDataSetRows("sp_GetMandatorInfo", parms);
				if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				{
					return ds.Tables[0].Rows[0];
				}
				return null;
			}
		}

		/// <summary>
		/// The name of the mandator with the given id; empty when there is none.
		/// </summary>
		public static string MandantName(Guid mandatorId)
		{
			if (mandatorId == Guid.Empty)
			{
				return string.Empty;
			}
			Mandator cached;
			if (_mandators.TryGetValue(mandatorId, out cached))
			{
				return cached.Name;
			}
			DataRow info = MandantInfo(mandatorId);
			return info == null ? string.Empty : info["name"].ToString();
		}

		/// <summary>
		/// The settings (key → value) stored for the mandator.
		/// </summary>
		public static Dictionary<string, string> GetMandatorSettings(Guid mandatorId)
		{
			var settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			var parms = new List<SqlParameter> { new SqlParameter("@mandator_id", mandatorId) };
			using (var dbAccess = new DbAccess())
			{
				DataSet ds = dbAccess.GetDataSetRows("sp_GetMandatorSettings", parms);
				if (ds != null && ds.Tables.Count > 0)
				{
					foreach (DataRow row in ds.Tables[0].Rows)
					{
						settings[row["settingKey"].ToString()] = row.IsNull("settingValue") ? null : row["settingValue"].ToString();
					}
				}
			}
			return settings;
		}

		/// <summary>
		/// All mandators that are not (logically) deleted, ordered by name.
		/// </summary>
		public static DataTable GetActiveMandators()
		{
			using (var dbAccess = new DbAccess())
			{
				DataSet ds = dbAccess.GetDataSetRows("sp_GetActiveMandators", new List<SqlParameter>());
				return ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
			}
		}

		/// <summary>
		/// One page of mandators.
		/// </summary>
		/// <param name="sortOrder">sort order</param>
		/// <param name="userId">the requesting user (0: none)</param>
		/// <param name="onlyOwnMandator">only the requesting user's mandator</param>
		/// <param name="cursorPos">first record (1-based)</param>
		/// <param name="maxRecords">records per page</param>
		/// <param name="recordsInDatabase">receives the number of all matching records</param>
		/// <param name="filter">search pattern on name and description</param>
		/// <param name="includeDeleted">also logically deleted mandators</param>
		/// <param name="mandatorIds">only these mandators (null: all)</param>
		/// <param name="withStatistics">with the number of users of each mandator</param>
		public static DataTable Select(SortOrder sortOrder, int userId, bool onlyOwnMandator, int cursorPos, int maxRecords, ref int recordsInDatabase,
			string filter, bool includeDeleted, IEnumerable<Guid> mandatorIds, bool withStatistics)
		{
			recordsInDatabase = 0;
			Tuple<string, string> pattern = DbUtil.SplitSeachPattern(filter, true);
			var parms = new List<SqlParameter>
			{
				new SqlParameter("@sortOrder", (int)sortOrder),
				userId > 0 ? new SqlParameter("@current_user_id", userId) : new SqlParameter("@current_user_id", SqlDbType.Int) { Value = DBNull.Value },
				new SqlParameter("@onlyOwnMandator", onlyOwnMandator),
				new SqlParameter("@cursorPos", cursorPos > 0 ? cursorPos : 1),
				maxRecords > 0 ? new SqlParameter("@recordsPerPage", maxRecords) : new SqlParameter("@recordsPerPage", SqlDbType.Int) { Value = DBNull.Value },
				new SqlParameter("@pattern1", SqlDbType.NVarChar) { Value = (object)pattern.Item1 ?? DBNull.Value },
				new SqlParameter("@pattern2", SqlDbType.NVarChar) { Value = (object)pattern.Item2 ?? DBNull.Value },
				new SqlParameter("@includeDeleted", includeDeleted),
				new SqlParameter("@withStatistics", withStatistics)
			};
			if (mandatorIds != null)
			{
				parms.Add(DbUtil.Param("@mandator_ids", mandatorIds));
			}

			using (var dbAccess = new DbAccess())
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows(out ds, "sp_GetMandators", parms);
				if (result != 0 || ds == null || ds.Tables.Count == 0)
				{
					log.WarnFormat("sp_GetMandators returned {0}", result);
					return new DataTable();
				}
				DataTable table = ds.Tables[0];
				if (table.Rows.Count > 0 && table.Columns.Contains("recordsInDatabase"))
				{
					recordsInDatabase = Convert.ToInt32(table.Rows[0]["recordsInDatabase"]);
				}
				else
				{
					recordsInDatabase = table.Rows.Count;
				}
				return table;
			}
		}
	}
}
