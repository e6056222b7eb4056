using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Dapper;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Writing the action protocol (who did what, when, on which object).
	/// </summary>
	public partial class AppUser
	{
		/// <summary>
		/// Writes an entry of the action protocol.
		/// </summary>
		/// <param name="mandatorId">mandator the action happened in</param>
		/// <param name="userId">user who executed the action</param>
		/// <param name="action">type of the action</param>
		/// <param name="description">details of the action</param>
		/// <param name="executionTimeMs">execution time in milliseconds</param>
		/// <param name="logObjectId">id of the affected object</param>
		/// <param name="logObjectId2">second id of the affected object</param>
		/// <param name="logObjectIntId">int id of the affected object</param>
		/// <param name="logObjectIntId2">second int id of the affected object</param>
		/// <returns>id of the protocol entry; Guid.Empty when it could not be written</returns>
		public static Guid LogAction(Guid mandatorId, int userId, EnumAction action, string description, int executionTimeMs = 0,
			Guid? logObjectId = null, Guid? logObjectId2 = null, int? logObjectIntId = null, int? logObjectIntId2 = null)
		{
			return WriteLogEntry(mandatorId, userId, action, null, description, executionTimeMs, logObjectId, logObjectId2, logObjectIntId, logObjectIntId2, null, null);
		}

		/// <summary>
		/// Writes an entry of the action protocol with a CSV file attached (e.g. the result list of an import).
		/// </summary>
		/// <param name="fileNamePrefix">start of the attachment's file name (date and time and ".csv" are appended)</param>
		/// <param name="attachementMemoryStream">content of the attachment</param>
		public static Guid LogActionAttachCsvFile(Guid mandatorId, int userId, EnumAction action, string fileNamePrefix, string description,
			int executionTimeMs = 0, Guid? logTargetId = null, MemoryStream attachementMemoryStream = null)
		{
			string fileName = null;
			byte[] content = null;
			if (attachementMemoryStream != null)
			{
				fileName = string.Format("{0}{1:yyyyMMdd_HHmmss}.csv", fileNamePrefix, DateTime.Now);
				content = attachementMemoryStream.ToArray();
			}
			return WriteLogEntry(mandatorId, userId, action, null, description, executionTimeMs, logTargetId, null, null, null, fileName, content);
		}

		/// <summary>
		/// Writes an entry of the action protocol for an action of this user in the user's mandator.
		/// </summary>
		public Guid LogAction(EnumAction action, string description, int executionTimeMs = 0,
			Guid? logObjectId = null, Guid? logObjectId2 = null, int? logObjectIntId = null, int? logObjectIntId2 = null)
		{
			return LogAction(MandantId, UserId, action, description, executionTimeMs, logObjectId, logObjectId2, logObjectIntId, logObjectIntId2);
		}

		/// <summary>
		/// Writes an entry of the action protocol for an action of this user on an item and a user.
		/// </summary>
		public Guid LogAction(EnumAction action, string description, int executionTimeMs, Guid itemId, int userId)
		{
			return LogAction(MandantId, UserId, action, description, executionTimeMs, itemId, null, userId, null);
		}

		/// <summary>
		/// Writes an entry of the action protocol for an action of this user that is not finished yet (e.g. queued).
		/// </summary>
		public Guid LogAction(EnumAction action, string description, EnumActionStatus status,
			Guid? logObjectId = null, Guid? logObjectId2 = null, int? logObjectIntId = null, int? logObjectIntId2 = null)
		{
			return WriteLogEntry(MandantId, UserId, action, (int)status, description, 0, logObjectId, logObjectId2, logObjectIntId, logObjectIntId2, null, null);
		}

		private static Guid WriteLogEntry(Guid mandatorId, int userId, EnumAction action, int? status, string description, int executionTimeMs,
			Guid? logObjectId, Guid? logObjectId2, int? logObjectIntId, int? logObjectIntId2, string attachmentName, byte[] attachment)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@mandator_id", mandatorId == Guid.Empty ? (Guid?)null : mandatorId, DbType.Guid);
			parameters.Add("@user_id", userId > 0 ? userId : (int?)null, DbType.Int32);
			parameters.Add("@action", (int)action, DbType.Int32);
			parameters.Add("@actionCodeKey", action.ToString(), DbType.String);
			parameters.Add("@actionStatus", status, DbType.Int32);
			parameters.Add("@description", description, DbType.String);
			parameters.Add("@executionTime", executionTimeMs, DbType.Int32);
			parameters.Add("@logObject_id", logObjectId, DbType.Guid);
			parameters.Add("@logObject2_id", logObjectId2, DbType.Guid);
			parameters.Add("@logObjectInt_id", logObjectIntId, DbType.Int32);
			parameters.Add("@logObjectInt2_id", logObjectIntId2, DbType.Int32);
			parameters.Add("@attachmentName", attachmentName, DbType.String);
			parameters.Add("@attachment", attachment, DbType.Binary);
			try
			{
				using (SqlConnection connection = Database.CreateConnection())
				{
					connection.Open();
					return connection.ExecuteScalar<Guid?>("sp_LogAction", parameters, commandTimeout: Database.CommandTimeout, commandType: CommandType.StoredProcedure) ?? Guid.Empty;
				}
			}
			catch (Exception ex)
			{
				// the protocol must not break the action it protocols
				log.Error(string.Format("Could not write the action protocol entry {0} ({1}) of user {2}", action, description, userId), ex);
				return Guid.Empty;
			}
		}
	}
}
