using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// The MS Teams data of chats (objects of type <see cref="BOObjects.ObjectType.Chat"/>): the Teams chat id, its web URL,
    /// and the target groups whose members take part.
    /// </summary>
    [ComVisible(true)]
    public class BOChats
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOChats));

        /// <summary>
        /// The Teams chat id (Item1) and web URL (Item2) of the chat; empty strings when none are stored.
        /// </summary>
        public static Tuple<string, string> GetChatIdAndWebURL(Guid chatId)
        {
            const string sp = "sp_GetChat";
            var parms = new List<SqlParameter> { new SqlParameter("@chat_id", SqlDbType.UniqueIdentifier) { Value = chatId } };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                List<DataRow> rows = dataSet.ExtractDataRows(returnValue);
                if (rows == null || rows.Count == 0)
                {
                    return new Tuple<string, string>(string.Empty, string.Empty);
                }
                return new Tuple<string, string>(
                    rows[0].GetColumnValue("teamsChatId", string.Empty) ?? string.Empty,
                    rows[0].GetColumnValue("webURL", string.Empty) ?? string.Empty);
            }
        }

        /// <summary>
        /// Stores the Teams chat id and web URL of the chat.
        /// </summary>
        public static void SaveChat(Guid chatId, string teamsChatId, string webUrl)
        {
            const string sp = "sp_SaveChat";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@chat_id", SqlDbType.UniqueIdentifier) { Value = chatId },
                new SqlParameter("@teamsChatId", SqlDbType.NVarChar) { Value = string.IsNullOrEmpty(teamsChatId) ? DBNull.Value : (object)teamsChatId },
                new SqlParameter("@webURL", SqlDbType.NVarChar) { Value = string.IsNullOrEmpty(webUrl) ? DBNull.Value : (object)webUrl }
            };
            DbProcedures.Execute(sp, parms);
        }

        /// <summary>
        /// The target groups assigned to the chat (id, title).
        /// </summary>
        public static DataTable SelectTargetGroups(Guid chatId)
        {
            const string sp = "sp_GetChatTargetGroups";
            var parms = new List<SqlParameter> { new SqlParameter("@chat_id", SqlDbType.UniqueIdentifier) { Value = chatId } };

            using (var dbAccess = new DbAccess())
            {
                DataSet dataSet;
                int returnValue = dbAccess.GetDataSetRows(out dataSet, sp, parms);
                if (returnValue != (int)SP_RETURN_VALUE.OK || dataSet == null || dataSet.Tables.Count == 0)
                {
                    log.WarnFormat("{0} returned {1} for chat '{2}'", sp, returnValue, chatId);
                    return null;
                }
                return dataSet.Tables[0];
            }
        }

        /// <summary>
        /// Replaces the target groups assigned to the chat.
        /// </summary>
        public static void SaveAssignedTargetGroups(Guid chatId, IEnumerable<int> targetGroupIds)
        {
            const string sp = "sp_SaveChatTargetGroups";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@chat_id", SqlDbType.UniqueIdentifier) { Value = chatId },
                DbUtil.Param("@targetGroup_ids", targetGroupIds ?? new List<int>())
            };
            DbProcedures.Execute(sp, parms);
        }
    }
}
