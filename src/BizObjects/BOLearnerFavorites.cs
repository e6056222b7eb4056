/*
 * Checks and removes a learner's favorite marking of an item. Each call opens its own connection,
 * which is closed when the using block ends, and runs one stored procedure with the user id and
 * item id.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The items a learner marked as favorites.
    /// </summary>
    [ComVisible(true)]
    public class BOLearnerFavorites
    {
        public static bool IsUserItemFavorite(int userId, Guid itemId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // Dapper converts the first column of the first row that the procedure returns to
                // bool.
                return connection.ExecuteScalar<bool>("sp_IsUserItemFavorite",
                    new { user_id = userId, item_id = itemId },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }
        }

        public static void DeleteLearnerFavorite(int userId, Guid itemId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // The row count that Execute returns is not checked here, so deleting an item that
                // was not a favorite looks the same as a real delete.
                connection.Execute("sp_DeleteLearnerFavorite",
                    new { user_id = userId, item_id = itemId },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }
        }
    }
}
