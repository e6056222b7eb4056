using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.Placeholders;
using System.Data;
using Veldabex.DataAccess;
using System.Net.Mail;
using log4net;
using Veldabex.Core;
using Veldabex.BizObjects.ItemBooking;
using System.Data.SqlClient;
using Dapper;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Database access for the mail queue, send results, recipient lookup and the notification mail
    /// log.
    /// </summary>
    [ComVisible(true)]
    public class BOMail : IMailData
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOMail));

        #region IMailData Members

        /// <summary>
        /// The connection is closed even when the procedure throws, and the exception still reaches
        /// the caller.
        /// </summary>
        public static void SetResult(Guid id, int newState, string resultMessage)
        {
            DbAccess db = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@id", id));
            parameters.Add(new SqlParameter("@resultCode", newState));
            parameters.Add(new SqlParameter("@resultMessage", resultMessage));

            try
            {
                db.Execute("sp_SetMailResult", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        /// <summary>
        /// A DataSet holds its rows without a live connection, so closing the connection in finally
        /// after the return value is built does not empty the result.
        /// </summary>
        public static DataSet GetNextMailToSend(int processId)
        {
            DbAccess db = new DbAccess();

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@processId", processId));

            try
            {
                return db.GetDataSetRows("sp_GetNextMailToSend", parameters);
            }
            finally
            {
                db.CloseConnection();
            }
        }

        public System.Collections.Generic.List<MailRecipient> GetMailRecipientsForUserIds(IEnumerable<int> userIds)
        {

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                // All user ids go in one table-valued parameter of type dbo.typeIntList, so the
                // parameter count does not grow with the list.
                return connection.Query<MailRecipient>("sp_GetMailRecipientsForUserIds", new
                {
                    userIdList = DbUtil.ConvertToDataTable(userIds).AsTableValuedParameter("dbo.typeIntList")
                },
                commandTimeout: Database.CommandTimeout,
                commandType: System.Data.CommandType.StoredProcedure
                ).ToList();
            }

        }

        #endregion

        /// <summary>
        /// Keeps, in input order, each filler that fills at least one placeholder in the template.
        /// Fillers with no overlap are dropped. Both lists must be non-null.
        /// </summary>
        public static List<IPlaceholderFiller> FindMatchingFillers(List<string> placeholdersToFill, IEnumerable<IPlaceholderFiller> placeholderFillers)
        {
            return placeholderFillers.Where(phf => placeholdersToFill.Intersect(phf.PlaceholdersFilled).Any()).ToList();
        }

        /// <summary>
        /// Adds mail to the notification_Mails list where it awaits physical or content beeing deleted after a fixed amount of days
        /// </summary>
        ///
        ///<parameter name="notificationId">Guid for the notification for which this mail is sent</parameter>
        ///<parameter name="to">Semikolon separated list of to who the mail is messaged</parameter>
        ///<parameter name="cc">Semikolon separated list of to who a carbon copy of the mail is messaged</parameter>
        ///<parameter name="bcc">Semikolon separated list of to who a blind carbon copy of the mail is messaged</parameter>
        ///<parameter name="from">Who the email is from</parameter>
        ///<parameter name="subject">The subject of the Email</parameter>
        ///<parameter name="codekey">Codekey of the mail to be send</parameter>

        public static void AddMailToNotifications(Guid notificationId, Guid mandatorId, string to, string cc, string bcc, string from, string subject, string codekey)
        {

            // Null gives an empty list. Split keeps empty entries, so "a;;b" or a trailing ";"
            // sends empty strings to the procedure.
            List<string> toList = to != null ? to.Split(';').ToList() : new List<string>();
            List<string> ccList = cc != null ? cc.Split(';').ToList() : new List<string>();
            List<string> bccList = bcc != null ? bcc.Split(';').ToList() : new List<string>();

            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute("sp_AddMailToNotifications", new
                {
                    BelongingNotificationId = notificationId,
                    MandatorId = mandatorId,
                    toList = DbUtil.ConvertToDataTable(toList).AsTableValuedParameter("dbo.typeStringList"),
                    ccList = DbUtil.ConvertToDataTable(ccList).AsTableValuedParameter("dbo.typeStringList"),
                    bccList = DbUtil.ConvertToDataTable(bccList).AsTableValuedParameter("dbo.typeStringList"),
                    from,
                    subject,
                    codekey,
                },
                commandTimeout: Database.CommandTimeout,
                commandType: System.Data.CommandType.StoredProcedure
                );
            }
        }

        ///<summary>
        ///Physical deletion of the old entries in notification_Mails.
        /// </summary>
        public static bool DeleteOldEntriesFromNotificationMailsPhysical()
        {
            // Returns false only when Execute returns 1, and true for every other value.
            // Exceptions propagate after the connection is closed.
            DbAccess db = new DbAccess();
            try
            {
                int status = db.Execute("sp_DeleteOldEntriesFromNotificationMailsPhysical", null);
                if (status == 1) return false;
            }
            finally
            {
                db.CloseConnection();
            }
            return true;
        }
    }
}
