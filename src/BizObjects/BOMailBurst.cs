using System;
using System.Data;
using System.Runtime.InteropServices;
using Dapper;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Mail bursts: a mail sent to several recipients at once, registered in the mail transfer (table tblMailTransfer).
    /// </summary>
    [ComVisible(true)]
    public class BOMailBurst
    {
        /// <summary>
        /// Registers a mail burst and returns its id.
        /// </summary>
        public static Guid RegisterMailBurst(Guid mandatorId, int? senderUserId, string generatorCodeKey, string subject, string body,
            string attachmentFileNames, DateTime registered, bool isActive, Guid? itemId)
        {
            var param = new DynamicParameters(new
            {
                mandator_id = mandatorId,
                sender_user_id = senderUserId,
                generatorCodeKey,
                subject,
                body,
                attachmentFileNames,
                registered,
                isActive,
                item_id = itemId
            });
            param.Add("@burst_id", dbType: DbType.Guid, direction: ParameterDirection.Output);

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute("sp_RegisterMailBurst", param,
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: Database.CommandTimeout);
            }

            return param.Get<Guid>("@burst_id");
        }
    }
}
