/*
 * Stores a prepared QueueMail as a row in SQL Server. The synchronous path passes the values to
 * the stored procedure sp_CreateMail through DbAccess, and the async path inserts directly into
 * tblMails with Dapper. Both first flatten the recipient lists into semicolon-separated strings
 * via AddressExtractor and turn the nullable send date into a plain DateTime. Errors in the
 * synchronous path reach the caller, while the async path logs them through log4net and completes
 * normally.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using WELRODOR.Utils;
using WELRODOR.Utils.Extensions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Dapper;
using System.Threading.Tasks;

namespace Veldabex.BizObjects.Mail.Enqueuer
{
    public class DatabaseMailEnqueuer : IMailEnqueuer
    {
        /// <summary>
        /// A single log4net logger for the class, used only by the async path to report failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseMailEnqueuer));

        /// <summary>
        /// Maps the QueueMail fields to typed SqlParameters and runs sp_CreateMail inside a
        /// DbAccess scope. Exceptions from the call are not caught here.
        /// </summary>
        public void EnqueueMail(QueueMail mail)
        {
            // Takes the DateTime part of the send date. For a DateTimeOffset this keeps the clock
            // time and drops the offset, so 09:00 +02:00 becomes 09:00; nothing converts it to
            // UTC.
            var dateToSend = (DateTime?)null;
            if (mail.DateToSend.HasValue)
                dateToSend = mail.DateToSend.Value.DateTime;


            // A size of -1 marks nvarchar(max), used for CC, BCC and attachment ids. mailTo falls
            // back to an empty string when there are no To recipients, so it is never null.
            // Attachment ids are joined with commas, so ids 3 and 7 give "3,7". IsActivated is
            // sent as 1 or 0.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", System.Data.SqlDbType.UniqueIdentifier) { Value = mail.Id },
                new SqlParameter("@codekey", System.Data.SqlDbType.NVarChar, 256) { Value = mail.CodeKey },
                new SqlParameter("@language_id", System.Data.SqlDbType.Int) { Value = mail.LanguageId },
                new SqlParameter("@mandator_id", System.Data.SqlDbType.UniqueIdentifier) { Value = mail.MandatorId },
                new SqlParameter("@user_id", System.Data.SqlDbType.Int) { Value = (object)mail.RecipientUserId },
                new SqlParameter("@mailTo", System.Data.SqlDbType.NVarChar, 512) { Value = AddressExtractor(mail.Message.To) ?? string.Empty },
                new SqlParameter("@mailCC", System.Data.SqlDbType.NVarChar, -1) { Value = (object)AddressExtractor(mail.Message.CC) },
                new SqlParameter("@mailBCC", System.Data.SqlDbType.NVarChar, -1) { Value = (object)AddressExtractor(mail.Message.Bcc) },
                new SqlParameter("@context_id", System.Data.SqlDbType.UniqueIdentifier) { Value = (object)mail.ContextId },
                new SqlParameter("@mailFrom", System.Data.SqlDbType.NVarChar, 128) { Value = mail.Message.From.Address.SubstituteWhen("x@y.z", null) },
                new SqlParameter("@mailFromFriendlyName", System.Data.SqlDbType.NVarChar, 128) { Value = mail.Message.From.DisplayName.NullIfEmpty() },
                new SqlParameter("@subject", System.Data.SqlDbType.NVarChar, 256) { Value = mail.Message.Subject },
                new SqlParameter("@body", System.Data.SqlDbType.NText) { Value = mail.Message.Body },
                new SqlParameter("@attachmentIds", System.Data.SqlDbType.NVarChar, -1) { Value = string.Join(",", mail.AttachmentIds).NullIfEmpty() },
                new SqlParameter("@dateToSend", System.Data.SqlDbType.DateTime) { Value = (object)dateToSend },
                new SqlParameter("@alternateViewMIME", System.Data.SqlDbType.NVarChar, 100) { Value = mail.AlternateViewMIME.NullIfEmpty() },
                new SqlParameter("@alternateViewContents", System.Data.SqlDbType.NVarChar, 2048) { Value = mail.AlternateViewContents.NullIfEmpty() },
                new SqlParameter("@activated", System.Data.SqlDbType.Int) { Value = mail.IsActivated ? 1 : 0 }
            };

            // Headers are added only when they contain non-whitespace text; otherwise no
            // @additionalHeaders parameter is passed at all. The parameter type is inferred from
            // the string value.
            if (!string.IsNullOrWhiteSpace(mail.AdditionalHeaders))
            {
                parameters.Add(new SqlParameter("@additionalHeaders", mail.AdditionalHeaders));
            }

            // DbAccess is disposed right after the single call, so each enqueue uses its own
            // database access scope.
            using (var db = new DbAccess())
            {
                db.Execute("sp_CreateMail", parameters);
            }
        }

        public async Task EnqueueMailAsync(QueueMail mail)
        {
            DateTime? dateToSend = null;
            if (mail.DateToSend.HasValue)
                dateToSend = mail.DateToSend.Value.DateTime;

            using (var conn = Database.CreateConnection())
            {
                try
                {
                    // The connection is opened explicitly before the insert, and the using block
                    // disposes it on both success and failure. The created column is filled by
                    // GETDATE() on the database server, not by the application clock.
                    await conn.OpenAsync();

                    // Insert directly into tblMails
                    var insertSql = @"
                    INSERT INTO tblMails
                    (
                        id,
                        created,
                        codekey,
                        language_id,
                        mandator_id,
                        user_id,
                        mailTo,
                        mailCC,
                        mailBCC,
                        mailFrom,
                        mailFromFriendlyName,
                        subject,
                        body,
                        dateToSend,
                        state,
                        resultMessage,
                        context_id,
                        attachmentIds,
                        alternateViewMIME,
                        alternateViewContents
                    )
                    VALUES
                    (
                        @id,
                        GETDATE(),
                        @codekey,
                        @language_id,
                        @mandator_id,
                        @user_id,
                        @mailTo,
                        @mailCC,
                        @mailBCC,
                        @mailFrom,
                        @mailFromFriendlyName,
                        @subject,
                        @body,
                        @dateToSend,
                        @state,
                        @resultMessage,
                        @context_id,
                        @attachmentIds,
                        @alternateViewMIME,
                        @alternateViewContents
                    )";

                    // Use Dapper's SqlMapper.ExecuteAsync with params
                    await conn.ExecuteAsync(insertSql, new
                    {
                        id = mail.Id,
                        codekey = mail.CodeKey,
                        language_id = mail.LanguageId,
                        mandator_id = mail.MandatorId,
                        user_id = mail.RecipientUserId,
                        mailTo = AddressExtractor(mail.Message.To) ?? string.Empty,
                        mailCC = AddressExtractor(mail.Message.CC),
                        mailBCC = AddressExtractor(mail.Message.Bcc),
                        context_id = mail.ContextId,
                        mailFrom = mail.Message.From.Address.SubstituteWhen("x@y.z", null),
                        mailFromFriendlyName = mail.Message.From.DisplayName.NullIfEmpty(),
                        subject = mail.Message.Subject,
                        body = mail.Message.Body,
                        attachmentIds = string.Join(",", mail.AttachmentIds).NullIfEmpty(),
                        dateToSend = dateToSend,
                        alternateViewMIME = mail.AlternateViewMIME.NullIfEmpty(),
                        alternateViewContents = mail.AlternateViewContents.NullIfEmpty(),
                        state = QueuedMailState.Testing,
                        resultMessage = "Refactor duplicate"
                    }, commandTimeout: Database.CommandTimeout);


                }
                catch (Exception ex)
                {
                    // The exception object goes to the log with the message, which keeps its stack
                    // trace.
                    Log.Error("Async mail enqueueing failed.", ex);
                }
            }
        }


        /// <summary>
        /// Joins only the bare addresses, without display names, with ';' between them. A
        /// collection of two entries that both have display names yields just their two addresses
        /// as "first;second". A null or empty collection gives null, which the callers pass on for
        /// CC and BCC, while To falls back to an empty string.
        /// </summary>
        private static string AddressExtractor(System.Net.Mail.MailAddressCollection addresses)
        {
            if (addresses == null || addresses.Count == 0)
                return null;

            return string.Join(";", addresses.Cast<System.Net.Mail.MailAddress>().Select(ma => ma.Address));
        }
    }
}
