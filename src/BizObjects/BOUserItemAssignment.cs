using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Static wrappers over the user-item assignment stored procedures; each call opens its own
	/// DbAccess.
	/// </summary>
	[ComVisible(true)]
	public static class BOUserItemAssignment
	{

		/// <summary>
		/// Creates a direct assignment of an item to a user.
		/// </summary>
		/// <param name="userId">Int id for the user.</param>
		/// <param name="itemId">Guid id for the item.</param>	
		/// <returns>true if item was assigned successfully, false if not</returns>
		public static bool CreateDirectAssignment(int userId, System.Guid itemId)
		{
			string sql = "sp_SaveUserItemAssignment";
			List<SqlParameter> arguments = new List<SqlParameter>
			{
				new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
				new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId }
			};

			using (DbAccess db = new DbAccess())
			{
				// Only a return value of 0 counts as success; exceptions from the call are not
				// caught and reach the caller.
				return db.Execute(sql, arguments) == 0 ? true : false;
			}
		}
		
		/// <summary>
		/// Deletes an assignment of an item to a user.
		/// </summary>
		/// <param name="userId">Int id for the user.</param>
		/// <param name="itemId">Guid id for the item.</param>	
		/// <returns>true if assignment was deleted successfully, false if not</returns>
		public static bool DeleteDirectAssignment(int userId, System.Guid itemId)
		{
			string sql = "sp_DeleteUserItemAssignment";
			List<SqlParameter> arguments = new List<SqlParameter>
			{
				new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
				new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId }
			};

			using (DbAccess db = new DbAccess())
			{
				// Same convention as CreateDirectAssignment: any nonzero return value means the
				// deletion failed.
				if(db.Execute(sql, arguments) != 0)
				{
					return false;
				}
			}

			return true;
		}
	}
}
