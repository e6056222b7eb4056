using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using log4net;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class BOMandator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BOMandator));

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
	}
}
