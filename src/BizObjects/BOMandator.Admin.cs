using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Veldabex.Core;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Creating and changing mandators (the certificate password is stored encrypted with <see cref="Cryptor"/>).
	/// </summary>
	public partial class BOMandator
	{
		/// <summary>
		/// Creates a mandator with its environment (default roles, organisation units, settings copied from the default mandator).
		/// </summary>
		/// <returns>0 on success, else the error code of the stored procedure</returns>
		public static int CreateMandatorWithEnvironment(string name, string description, string host, int currentUserId,
			string educationProvider, string companyId, string certificatePassword, DateTime? logicallyDeletionDate)
		{
			var parms = MandatorParameters(description, host, currentUserId, educationProvider, companyId, certificatePassword, logicallyDeletionDate);
			parms.Insert(0, new SqlParameter("@name", name));
			using (var dbAccess = new DbAccess())
			{
				return dbAccess.Execute("sp_CreateMandatorWithEnvironment", parms);
			}
		}

		/// <summary>
		/// Changes the data of a mandator.
		/// </summary>
		/// <returns>true when the mandator was changed</returns>
		public static bool Update(Guid mandatorId, string description, string host, int currentUserId,
			string educationProvider, string companyId, string certificatePassword, DateTime? logicallyDeletionDate)
		{
			var parms = MandatorParameters(description, host, currentUserId, educationProvider, companyId, certificatePassword, logicallyDeletionDate);
			parms.Insert(0, new SqlParameter("@mandator_id", mandatorId));
			int result;
			using (var dbAccess = new DbAccess())
			{
				result = dbAccess.Execute("sp_UpdateMandator", parms);
			}
			Mandator removed;
			_mandators.TryRemove(mandatorId, out removed);
			return result == 0;
		}

		private static List<SqlParameter> MandatorParameters(string description, string host, int currentUserId,
			string educationProvider, string companyId, string certificatePassword, DateTime? logicallyDeletionDate)
		{
			return new List<SqlParameter>
			{
				new SqlParameter("@description", (object)description ?? DBNull.Value),
				new SqlParameter("@host", (object)host ?? DBNull.Value),
				new SqlParameter("@current_user_id", currentUserId),
				new SqlParameter("@educationProvider", string.IsNullOrEmpty(educationProvider) ? (object)DBNull.Value : educationProvider),
				new SqlParameter("@companyId", string.IsNullOrEmpty(companyId) ? (object)DBNull.Value : companyId),
				new SqlParameter("@certificatePassword", string.IsNullOrEmpty(certificatePassword) ? (object)DBNull.Value : Cryptor.Encrypt(certificatePassword)),
				new SqlParameter("@logicallyDeletionDate", SqlDbType.DateTime) { Value = (object)logicallyDeletionDate ?? DBNull.Value }
			};
		}
	}
}
