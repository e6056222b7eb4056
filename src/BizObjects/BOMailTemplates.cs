using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Dapper;
using log4net;
using Veldabex.BizObjects.DataAccess;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.Mail.MessageHeader;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Data access of the mail templates: the templates of a mandator and their variants, their language specific
    /// contents, recipients, placeholders and the organisation units of organisation unit variants.
    /// </summary>
    [ComVisible(true)]
    public class BOMailTemplates
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BOMailTemplates));

        /// <summary>
        /// Column names of a mail template row.
        /// </summary>
        public static class Columns
        {
            public static readonly string Id = "id";
            public static readonly string Codekey = "codekey";
            public static readonly string IsSysMessage = "isSysMessage";
            public static readonly string ParentCodekey = "parentCodekey";
            public static readonly string VariantId = "variant_id";
            public static readonly string VariantType = "variantType";
        }

        /// <summary>
        /// Whether a mail template is a system message (column <see cref="Columns.IsSysMessage"/>).
        /// </summary>
        public enum isSysMessage
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// The subject and body of a mail template in one language.
        /// </summary>
        [Serializable]
        public class MailTemplateContents
        {
            public int LanguageId { get; set; }
            public string Subject { get; set; }
            public string Body { get; set; }
        }

        #region Templates

        /// <summary>
        /// The mail template row with the id <paramref name="id"/>, null if there is none.
        /// </summary>
        public static DataRow GetTemplate(Guid id)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id }
            };

            return GetFirstRow("sp_GetMailTemplateById", parameters);
        }

        /// <summary>
        /// The mail template row of the mandator with the code key <paramref name="codekey"/>, null if there is none.
        /// </summary>
        public static DataRow GetTemplate(Guid mandatorId, string codekey)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey }
            };

            return GetFirstRow("sp_GetMailTemplate", parameters);
        }

        /// <summary>
        /// The mail template of the mandator with the code key <paramref name="codekey"/>, null if there is none.
        /// </summary>
        public static MailTemplate GetMailTemplate(Guid mandatorId, string codekey)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.QueryFirstOrDefault<MailTemplate>("sp_GetMailTemplate", new
                {
                    mandator_id = mandatorId,
                    codekey
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The organisation unit variant of the mail template <paramref name="codekey"/> that applies to the user
        /// <paramref name="userId"/> (by his organisation units), or the template itself if no variant applies;
        /// null if the user's mandator has no such template.
        /// </summary>
        public static MailTemplate GetMailTemplateOUVariantForUser(int userId, string codekey)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.QueryFirstOrDefault<MailTemplate>("sp_GetMailTemplateOUVariantForUser", new
                {
                    user_id = userId,
                    codekey
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The name of the mail template <paramref name="codekey"/> in the language <paramref name="languageId"/>
        /// (resource MailTemplate.[codekey].Name of the mandator).
        /// </summary>
        public static string GetTemplateNameForCodekey(Mandator mandator, int languageId, string codekey)
        {
            return mandator.ResourceString(languageId, "MailTemplate." + codekey + ".Name");
        }

        /// <summary>
        /// Creates a variant of the mail template <paramref name="parentId"/> for the mandator of <paramref name="currentUser"/>;
        /// its code key is the parent's code key followed by "." and the resource OU.VariantCodeKeyTemplate.
        /// </summary>
        /// <returns>The id of the new mail template.</returns>
        public static Guid CreateVariantTemplate(AppUser currentUser, Guid parentId, MailTemplateVariantType variantType)
        {
            const string storedName = "sp_CreateMailTemplateVariant";

            var idParam = new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
            var parameters = new List<SqlParameter>
            {
                idParam,
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = currentUser.MandantId },
                new SqlParameter("@parent_id", SqlDbType.UniqueIdentifier) { Value = parentId },
                new SqlParameter("@variantType", SqlDbType.Int) { Value = (int)variantType },
                new SqlParameter("@codekeySuffix", SqlDbType.NVarChar) { Value = currentUser.ResourceString("OU.VariantCodeKeyTemplate") },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = currentUser.UserId }
            };

            using (var dbAccess = new DbAccess())
            {
                var result = dbAccess.Execute(storedName, parameters);
                if (result != 0)
                {
                    throw new DatabaseException(storedName, result);
                }

                return (Guid)idParam.Value;
            }
        }

        /// <summary>
        /// Saves the main data of the mail template <paramref name="id"/>.
        /// </summary>
        public static void Update(Guid id, string codekey, int categoryId, bool activated, int userId, MessageSensitivityLevel sensitivityLevel)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey },
                new SqlParameter("@category_id", SqlDbType.Int) { Value = categoryId },
                new SqlParameter("@activated", SqlDbType.Bit) { Value = activated },
                new SqlParameter("@messageSensitivityHeader", SqlDbType.Int) { Value = (int)sensitivityLevel },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId }
            };

            DbProcedures.Execute("sp_UpdateMailTemplate", parameters);
        }

        /// <summary>
        /// Saves who receives mails of the mail template <paramref name="codekey"/> of the mandator and how
        /// (each value a <see cref="MailRecipientType"/>), and its sender and signature type.
        /// </summary>
        public static void UpdateRecipients(Guid mandatorId, string codekey, short currentUserReceive, short affectedUserReceive,
            short specificUsersReceive, int specificUsersGroupId,
            short notificationMailAddressesReceive, string notificationMailAddresses,
            short roleReceive, int roleId,
            short targetGroupManagersReceive,
            short usersByItemReceive, short usersBySelfRegistrationLinkReceive,
            short trainingNotificationAddressesReceive, short documentNotificationAddressesReceive, short trainersReceive,
            short trainerBossesReceive, short trainingOrganizerReceive, short trainingLocation, short hotelReceive,
            short organisationRolesReceive, short organisationUnitManagersReceive, short organisationUnitDelegatesReceive,
            short senderType, short signatureType, short groupMailboxReceive)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey },
                new SqlParameter("@currentUserReceive", SqlDbType.SmallInt) { Value = currentUserReceive },
                new SqlParameter("@effectedUserReceive", SqlDbType.SmallInt) { Value = affectedUserReceive },
                new SqlParameter("@specificUsersReceive", SqlDbType.SmallInt) { Value = specificUsersReceive },
                new SqlParameter("@specificUsersGroup_id", SqlDbType.Int) { Value = specificUsersGroupId > 0 ? (object)specificUsersGroupId : DBNull.Value },
                new SqlParameter("@notificationMailAddressesReceive", SqlDbType.SmallInt) { Value = notificationMailAddressesReceive },
                new SqlParameter("@notificationMailAddresses", SqlDbType.NVarChar) { Value = (object)notificationMailAddresses ?? DBNull.Value },
                new SqlParameter("@roleReceive", SqlDbType.SmallInt) { Value = roleReceive },
                new SqlParameter("@role_id", SqlDbType.Int) { Value = roleId > 0 ? (object)roleId : DBNull.Value },
                new SqlParameter("@targetGroupManagersReceive", SqlDbType.SmallInt) { Value = targetGroupManagersReceive },
                new SqlParameter("@usersByItemReceive", SqlDbType.SmallInt) { Value = usersByItemReceive },
                new SqlParameter("@usersBySelfRegistrationLinkReceive", SqlDbType.SmallInt) { Value = usersBySelfRegistrationLinkReceive },
                new SqlParameter("@trainingNotificationAddressesReceive", SqlDbType.SmallInt) { Value = trainingNotificationAddressesReceive },
                new SqlParameter("@documentNotificationAddressesReceive", SqlDbType.SmallInt) { Value = documentNotificationAddressesReceive },
                new SqlParameter("@trainersReceive", SqlDbType.SmallInt) { Value = trainersReceive },
                new SqlParameter("@trainerBossesReceive", SqlDbType.SmallInt) { Value = trainerBossesReceive },
                new SqlParameter("@trainingOrganizerReceive", SqlDbType.SmallInt) { Value = trainingOrganizerReceive },
                new SqlParameter("@trainingLocation", SqlDbType.SmallInt) { Value = trainingLocation },
                new SqlParameter("@hotelReceive", SqlDbType.SmallInt) { Value = hotelReceive },
                new SqlParameter("@organisationRolesReceive", SqlDbType.SmallInt) { Value = organisationRolesReceive },
                new SqlParameter("@organisationUnitManagersReceive", SqlDbType.SmallInt) { Value = organisationUnitManagersReceive },
                new SqlParameter("@organisationUnitDelegatesReceive", SqlDbType.SmallInt) { Value = organisationUnitDelegatesReceive },
                new SqlParameter("@senderType", SqlDbType.SmallInt) { Value = senderType },
                new SqlParameter("@signatureType", SqlDbType.SmallInt) { Value = signatureType },
                new SqlParameter("@groupMailboxReceive", SqlDbType.SmallInt) { Value = groupMailboxReceive }
            };

            DbProcedures.Execute("sp_UpdateMailTemplateRecipients", parameters);
        }

        #endregion

        #region Contents

        /// <summary>
        /// The row (subject, body) of the mandator's own contents of the mail template <paramref name="codekey"/>
        /// in the language <paramref name="languageId"/>, null if there are none.
        /// </summary>
        public static DataRow GetTemplateContents(Guid mandatorId, string codekey, int languageId)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId }
            };

            return GetFirstRow("sp_GetMailTemplateContents", parameters);
        }

        /// <summary>
        /// The mandator's own contents of the mail template <paramref name="codekey"/> in all languages that have some.
        /// </summary>
        public static List<MailTemplateContents> GetTemplateAllLanguagesContents(Guid mandatorId, string codekey)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.Query<MailTemplateContents>("sp_GetMailTemplateAllLanguagesContents", new
                {
                    mandator_id = mandatorId,
                    codekey
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure
                ).ToList();
            }
        }

        /// <summary>
        /// Saves the mandator's own subject and body of the mail template <paramref name="codekey"/> in the language <paramref name="languageId"/>.
        /// </summary>
        public static void UpdateContents(Guid mandatorId, string codekey, int languageId, string subject, string body, int userId)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId },
                new SqlParameter("@subject", SqlDbType.NVarChar) { Value = (object)subject ?? DBNull.Value },
                new SqlParameter("@body", SqlDbType.NVarChar) { Value = (object)body ?? DBNull.Value },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId }
            };

            DbProcedures.Execute("sp_UpdateMailTemplateContents", parameters);
        }

        /// <summary>
        /// Removes the mandator's own contents of the mail template <paramref name="codekey"/> in the language
        /// <paramref name="languageId"/> (the template's texts of the language set apply again).
        /// </summary>
        public static void RemoveContents(Guid mandatorId, string codekey, int languageId, int userId)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey },
                new SqlParameter("@language_id", SqlDbType.Int) { Value = languageId },
                new SqlParameter("@current_user_id", SqlDbType.Int) { Value = userId }
            };

            DbProcedures.Execute("sp_RemoveMailTemplateContents", parameters);
        }

        #endregion

        #region Placeholders

        /// <summary>
        /// The placeholders (column "placeholder") known for the mail template <paramref name="codekey"/>.
        /// </summary>
        public static DataTable GetPlaceholders(string codekey)
        {
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@codekey", SqlDbType.NVarChar) { Value = codekey }
            };

            using (var dbAccess = new DbAccess())
            {
                var dataSet = dbAccess.GetDataSetRows("sp_GetMailTemplatePlaceholders", parameters);
                return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
            }
        }

        /// <summary>
        /// Records <paramref name="placeholders"/> as the placeholders of the mail template <paramref name="codekey"/>.
        /// </summary>
        public static void UpdatePlaceholders(string codekey, List<string> placeholders)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute("sp_UpdateMailTemplatePlaceholders", new
                {
                    codekey,
                    placeholderList = DbUtil.ConvertToDataTable(placeholders).AsTableValuedParameter("dbo.typeStringList")
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure
                );
            }
        }

        #endregion

        #region Organisation units

        /// <summary>
        /// The organisation units assigned to the organisation unit variant <paramref name="variantId"/>.
        /// </summary>
        public static List<Guid> GetTemplateAssignedOrgUnits(Guid variantId)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                return connection.Query<Guid>("sp_GetMailTemplateVariantOrgUnits", new
                {
                    variant_id = variantId
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure
                ).ToList();
            }
        }

        /// <summary>
        /// Assigns exactly the organisation units <paramref name="orgUnitIds"/> to the organisation unit variant <paramref name="variantId"/>.
        /// </summary>
        public static void UpdateOrgUnitsForOrgUnitVariant(Guid variantId, List<Guid> orgUnitIds)
        {
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                connection.Execute("sp_UpdateMailTemplateVariantOrgUnits", new
                {
                    variant_id = variantId,
                    orgUnitIdList = DbUtil.ConvertToDataTable(orgUnitIds ?? new List<Guid>()).AsTableValuedParameter("dbo.typeGuidList")
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure
                );
            }
        }

        /// <summary>
        /// The group mailbox addresses of the organisation units of the user <paramref name="userId"/> (mandator <paramref name="mandatorId"/>).
        /// Addresses that are no valid mail addresses are logged and left out.
        /// </summary>
        public static List<MailAddress> GetAllUserGroupboxMailAddresses(Guid mandatorId, int userId)
        {
            List<string> addresses;
            using (var connection = Database.CreateConnection())
            {
                connection.Open();
                addresses = connection.Query<string>("sp_GetAllUserGroupboxMailAddresses", new
                {
                    mandator_id = mandatorId,
                    user_id = userId
                },
                commandTimeout: Database.CommandTimeout,
                commandType: CommandType.StoredProcedure
                ).ToList();
            }

            var mailAddresses = new List<MailAddress>();
            foreach (var address in addresses.Where(a => !string.IsNullOrWhiteSpace(a)))
            {
                try
                {
                    mailAddresses.Add(new MailAddress(address.Trim()));
                }
                catch (FormatException exception)
                {
                    log.Warn($"Invalid group mailbox address '{address}' for user {userId} (mandator {mandatorId})", exception);
                }
            }

            return mailAddresses;
        }

        #endregion

        private static DataRow GetFirstRow(string storedName, List<SqlParameter> parameters)
        {
            using (var dbAccess = new DbAccess())
            {
                var dataSet = dbAccess.GetDataSetRows(storedName, parameters);
                if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                {
                    return null;
                }

                return dataSet.Tables[0].Rows[0];
            }
        }
    }
}
