using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Items that expire (recertification) and their expiration for users.
    /// </summary>
    [ComVisible(true)]
    public class BOExpiredItems
    {
        /// <summary>
        /// The certification types the mandator works with.
        /// </summary>
        public static List<CertificationType> GetAllowedCertificationTypesForMandator(Guid mandatorId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.Query<int>("sp_GetAllowedCertificationTypes",
                        new { mandator_id = mandatorId },
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: Database.CommandTimeout)
                    .Select(type => (CertificationType)type)
                    .ToList();
            }
        }

        /// <summary>
        /// True if the user's status in the item is ready to be overridden voluntarily (the item expires soon or has expired).
        /// </summary>
        public static bool IsReadyForVoluntaryOverride(int userId, Guid itemId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.ExecuteScalar<bool>("sp_IsReadyForVoluntaryOverride",
                    new { user_id = userId, item_id = itemId },
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }
        }
    }
}
