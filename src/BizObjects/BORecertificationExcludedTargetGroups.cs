/*
 * Saves a temporary version of an item's excluded target group list through a stored procedure and
 * copies back the version number the database returns. The caller's object is changed in place,
 * and only after a zero return code. Removing a temporary version goes through a shared helper,
 * given the table name and its key column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;
using static Veldabex.DataAccess.DbUtil;

namespace Veldabex.BizObjects
{
	[ComVisible(true)]
	public class BORecertificationExcludedTargetGroups : IRecertificationExcludedTargetGroupsData
	{
		public Result<RecertificationExcludedTargetGroups> CreateTempVersion(RecertificationExcludedTargetGroups excludedTGs)
		{
			string sql = "sp_CreateRecertificationExcludedTargetGroupsTempVersions";
			// Input and output, so the procedure can replace the version sent and its new value
			// can be read after the call.
			var returnVersion = new SqlParameter("version", SqlDbType.Int) { Value = excludedTGs.Version, Direction = ParameterDirection.InputOutput };
			var p = new List<SqlParameter>
			{
				new SqlParameter("item_id", SqlDbType.UniqueIdentifier) {Value = excludedTGs.ItemId},
				Param("excludedTargetGroups", excludedTGs.TargetGroupIds)
			};
			p.Add(returnVersion);

			using (var db = new DbAccess())
			{
				int retVal;
				try
				{
					retVal = db.Execute(sql, p);
				}
				catch (SqlException)
				{
					// The exception is caught and turned into a failed Result without its details.
					return Result.Fail<RecertificationExcludedTargetGroups>($"SqlException occurred calling {sql}, check the log for details.");
				}

				// Any nonzero return code counts as failure and leaves the object's version
				// unchanged.
				if (retVal != 0)
				{
					return Result.Fail<RecertificationExcludedTargetGroups>($"Call to {sql} failed with return value {retVal}");
				}
			}

			// A DBNull output keeps the version that was sent.
			if (returnVersion != null && returnVersion.Value != DBNull.Value)
			{
				excludedTGs.Version = int.Parse(returnVersion.Value.ToString());
			}

			return Result.Ok(excludedTGs);
		}

		public bool RemoveTempVersion(Guid id, int version)
		{
			return DbVersionData.DeleteTempVersion(id, version, "tblRecertificationExcludedTargetGroups", "item_id").Success;
		}
	}
}
