/*
 * Builds a templated outgoing mail for a mandator and hands it to a mail enqueuer instead of
 * sending it directly. The public constructors chain down to a private one that reads the stored
 * template row into the recipient-type fields and a header decorator. That constructor then
 * resolves subject and body through GetSubjectBodyAndParentKeyTemplate, which can walk from a
 * template to its parent and grandparent keys. SendAddressedMail replaces the address lists, can
 * switch language, fills item placeholders and queues a copy whose text has its placeholders
 * substituted. Static helpers collect notification addresses through a stored procedure, merge
 * them and reduce them to a de-duplicated semicolon list; others check mail addresses or add them.
 */
namespace Veldabex.BizObjects.Mail
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net.Mail;
    using System.Runtime.InteropServices;
    using System.Web;
    using log4net;
    using WELRODOR.Utils;
    using WELRODOR.Utils.Extensions;
    using Veldabex.BizObjects.Mail.Enqueuer;
    using Veldabex.BizObjects.Mail.MessageHeader;
    using Veldabex.Core.DTO;
    using Veldabex.Core.Enums;
    using Veldabex.DataAccess;
    #endregion

    [ComVisible(true)]
    public partial class RefactoredVeldabexMailMessage : System.Net.Mail.MailMessage
    {
        #region private fields
        /// <summary>
        /// Key of the template this message was built from; it is the last fallback when choosing
        /// the key for placeholder lookup and documentation.
        /// </summary>
        private string _codekey;
        /// <summary>
        /// Read from the template row; when set, subject and body are first resolved under this key
        /// instead of _codekey.
        /// </summary>
        private string _parentCodekey;
        /// <summary>
        /// Set from the third item of the template resolution; it is non-null only when the parent
        /// template is itself a variant.
        /// </summary>
        private string _grandparentCodekey;
        private Mandator _mandator;
        /// <summary>
        /// Recipient user id passed to the queued mail and used to fetch an instance link;
        /// SendAddressedMail overwrites it for personalised recipients.
        /// </summary>
        private int? _userID;
        private string _alternateViewMIME;
        private string _alternateViewContents;
        private Guid? _variantId;
        /// <summary>
        /// Stored only when the constructor receives a positive id, so zero or negative ids leave
        /// it null.
        /// </summary>
        private int? _currentUser_id;
        private int? _affectedUser_id;
        private DataRow _affectedUser;
        private Guid? _item_id;
        private bool _supportsRecipientAssignment;
        private bool _isMessageForAffectedUser;
        /// <summary>
        /// Each ReceipientType field below is cast from an integer column of the template row; None
        /// (0) means that recipient group is not addressed.
        /// </summary>
        private ReceipientType _currentUserReceive;
        private ReceipientType _affectedUserReceive;
        private ReceipientType _specificUsersReceive;
        private int? _specificUsersGroup_id;
        private ReceipientType _notificationMailAddressesReceive;
        private string _notificationMailAddresses;
        private ReceipientType _roleReceive;
        private int? _role_id;
        private ReceipientType _organisationRolesReceive;
        private ReceipientType _targetGroupManagersReceive;
        private ReceipientType _usersByItemReceive;
        private ReceipientType _usersBySelfRegistrationLinkReceive;
        private ReceipientType _trainingNotificationAddressesReceive;
        private ReceipientType _documentNotificationAddressesReceive;
        private ReceipientType _trainersReceive;
        private ReceipientType _trainerBossesReceive;
        private ReceipientType _trainingOrganizerReceive;
        private ReceipientType _trainingLocation;
        private ReceipientType _hotel;
        private ReceipientType _orgUnitManagersReceive;
        private ReceipientType _orgUnitDelegatesReceive;
        /// <summary>
        /// Copies the org-unit-manager setting only when the mandator enables notifying managers of
        /// higher units; otherwise it is None.
        /// </summary>
        private ReceipientType _mailNotificationOfHigherOuManagers;
        private ReceipientType _groupMailboxReceive;
        /// <summary>
        /// Created at the end of the template read in the constructor; CreateMessageForQueuing asks
        /// it for the additional mail headers.
        /// </summary>
        private IMessageHeaderDecorator _messageHeaderDecorator;
        /// <summary>
        /// Lazily filled cache behind AllTemplatePlaceholders.
        /// </summary>
        private List<string> _allTemplatePlaceholders;
        /// <summary>
        /// Backing field for MailEnqueuer; null until it is first read or set.
        /// </summary>
        private IMailEnqueuer _mailEnqueuer;
        private Guid? contextID;
        #endregion

        #region public properties
        /// <summary>
        /// Loads the placeholder names once, using the most distant known ancestor key
        /// (grandparent, else parent, else own key). Example: grandparent null, parent "A", own key
        /// "B" loads the placeholders of "A". With no key or no rows the list stays empty, and
        /// because the empty list is cached no second lookup happens. Names are de-duplicated.
        /// </summary>
        public List<string> AllTemplatePlaceholders
        {
            get
            {
                if (this._allTemplatePlaceholders == null)
                {
                    this._allTemplatePlaceholders = new List<string>();
                    DataTable templatePlaceholders = null;
                    string codeKey = _grandparentCodekey ?? _parentCodekey ?? _codekey;
                    if (!string.IsNullOrEmpty(codeKey))
                    {
                        templatePlaceholders = BOMailTemplates.GetPlaceholders(codeKey);
                    }
                    if (templatePlaceholders != null)
                    {
                        this._allTemplatePlaceholders.AddRange(templatePlaceholders.AsEnumerable().Select(dr => dr["placeholder"].ToString()).Distinct());
                    }
                }
                return this._allTemplatePlaceholders;
            }
        }
        /// <summary>
        /// When true (the default), the full constructor throws if the template does not allow
        /// custom recipients.
        /// </summary>
        public bool CheckMailSupportsRecipientAssignment
        {
            get
            {
                return this._checkMailSupportsRecipientAssignment;
            }
            set
            {
                this._checkMailSupportsRecipientAssignment = value;
            }
        }
        /// <summary>
        /// Reflects the language in effect; SendAddressedMail can change it for a personalised
        /// recipient.
        /// </summary>
        public int LanguageId
        {
            get
            {
                return this._languageID;
            }
        }
        public Mandator Mandator
        {
            get
            {
                return this._mandator;
            }
        }
        /// <summary>
        /// Defaults to a DatabaseMailEnqueuer on first read; set it before calling
        /// SendAddressedMail to queue the mail somewhere else.
        /// </summary>
        public IMailEnqueuer MailEnqueuer
        {
            get
            {
                if(_mailEnqueuer == null)
                {
                    _mailEnqueuer = new DatabaseMailEnqueuer();
                }
                return _mailEnqueuer;
            }
            set
            {
                _mailEnqueuer = value;
            }
        }
        #endregion

        #region public constructors
        // mailTemplate supports custom recipients
        public RefactoredVeldabexMailMessage(Mandator mandator, string codekey, int language_id, int? currentUser_id, int? affectedUser_id, System.Guid? item_id, bool checkMailSupportsRecipientAssignment = true)
            : this(mandator, codekey, language_id, affectedUser_id)
        {
            // Must be stored before the check below, which reads it through the property;
            // _supportsRecipientAssignment was already loaded by the chained constructor.
            this._checkMailSupportsRecipientAssignment = checkMailSupportsRecipientAssignment;
            // If reading the template row failed, _supportsRecipientAssignment keeps its default
            // false, so this throws unless the check is switched off.
            if (this.CheckMailSupportsRecipientAssignment && !this._supportsRecipientAssignment)
            {
                throw new ArgumentException(string.Format("The mail template {0} does not support custom recipient definitions; please use another constructor!", codekey));
            }
            // Only positive ids are kept; note that affectedUser_id has already been stored
            // unchanged as _userID by the chained constructor.
            if (currentUser_id.HasValue && currentUser_id.GetValueOrDefault() > 0)
            {
                this._currentUser_id = currentUser_id;
            }
            if (affectedUser_id.HasValue && affectedUser_id.GetValueOrDefault() > 0)
            {
                this._affectedUser_id = affectedUser_id;
            }
            this._item_id = item_id;
        }
        // mailTemplate DOES NOT support custom recipients
        public RefactoredVeldabexMailMessage(Mandator mandator, string codekey, int language_id, int? user_id)
            : this(mandator, codekey, language_id)
        {
            // Stored as given, so null or non-positive ids are kept here too.
            this._userID = user_id;
        }
        // generic variant of constructor with no target
        private RefactoredVeldabexMailMessage(Mandator mandator, string

 codekey, int language_id)
            : this(mandator, language_id)
        {
            // Assigned before the template read so the log message and later lookups have the key
            // even when the read fails.
            this._codekey = codekey;
            this._languageID = language_id; //still public and set in base constructor!

            // Any exception in the template read is logged and swallowed; fields not reached keep
            // their defaults and subject and body are still resolved below.
            try
            {
                // mail-template
                DataRow mailTemplateRow = BOMailTemplates.GetTemplate(mandator.Id, codekey);
                // Requires the column to hold a boxed int; any value other than 1 deactivates the
                // message.
                this._activated = (int)mailTemplateRow["activated"] == 1;
                this._supportsRecipientAssignment = Convert.ToBoolean(mailTemplateRow["supportsRecipientAssignment"]);
                this._isMessageForAffectedUser = Convert.ToBoolean(mailTemplateRow["isMessageForEffectedUser"]);
                // direct recipients                
                this._currentUserReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["currentUserReceive"]);
                this._affectedUserReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["effectedUserReceive"]);
                this._specificUsersReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["specificUsersReceive"]);
                // Nullable columns become null instead of failing the conversion.
                this._specificUsersGroup_id = mailTemplateRow.IsNull("specificUsersGroup_id") ? (int?)null : Convert.ToInt32(mailTemplateRow["specificUsersGroup_id"]);
                this._notificationMailAddressesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["notificationMailAddressesReceive"]);
                // A semicolon-separated address list in the form split elsewhere in this class;
                // null when the column is empty.
                this._notificationMailAddresses = mailTemplateRow.IsNull("notificationMailAddresses") ? null : (string)mailTemplateRow["notificationMailAddresses"];
                // complex recipients
                this._roleReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["roleReceive"]);
                this._role_id = mailTemplateRow.IsNull("role_id") ? (int?)null : Convert.ToInt32(mailTemplateRow["role_id"]);
                this._organisationRolesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["organisationRolesReceive"]);
                this._targetGroupManagersReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["targetGroupManagersReceive"]);
                this._usersByItemReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["usersByItemReceive"]);
                this._usersBySelfRegistrationLinkReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["usersBySelfRegistrationLinkReceive"]);
                this._trainingNotificationAddressesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["trainingNotificationAddressesReceive"]);
                this._documentNotificationAddressesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["documentNotificationAddressesReceive"]);
                this._trainersReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["trainersReceive"]);
                this._trainerBossesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["trainerBossesReceive"]);
                this._trainingOrganizerReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["trainingOrganizerReceive"]);
                this._trainingLocation = (ReceipientType)Convert.ToInt32(mailTemplateRow["trainingLocation"]);
                this._hotel = (ReceipientType)Convert.ToInt32(mailTemplateRow["hotelReceive"]);
                this._orgUnitManagersReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["organisationUnitManagersReceive"]);
                this._orgUnitDelegatesReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["organisationUnitDelegatesReceive"]);

              // Example: with the mandator flag on and organisationUnitManagersReceive = 2 (CC),
              // higher managers are also CC; with the flag off they are None.
              this._mailNotificationOfHigherOuManagers = mandator.MailNotificationManagersOfHigherOu ? this._orgUnitManagersReceive : ReceipientType.None;
              this._groupMailboxReceive = (ReceipientType)Convert.ToInt32(mailTemplateRow["groupMailboxReceive"]);

                // A non-null parent key redirects subject and body lookup to the parent template
                // below.
                _parentCodekey = mailTemplateRow.IsNull(BOMailTemplates.Columns.ParentCodekey) ? null : (string)mailTemplateRow[BOMailTemplates.Columns.ParentCodekey];
                this._variantId = CommonHelper.GetGuidNullable(mailTemplateRow[BOMailTemplates.Columns.VariantId]);

                MessageSensitivityLevel messageHeaderLevel = MessageSensitivityLevel.Normal;
                // A missing sensitivity value falls back to the mandator's default for mail
                // templates; otherwise the stored integer is cast to the level enum.
                if (mailTemplateRow["messageSensitivityHeader"] == DBNull.Value)
                {
                    messageHeaderLevel = mandator.VeldabexSettings.AdminTool.DefaultValues.MailTemplates.GetMailHeaderSensitivity();
                }

                else
                {
                    messageHeaderLevel = (Veldabex.BizObjects.Mail.MessageHeader.MessageSensitivityLevel)Convert.ToInt32(mailTemplateRow["messageSensitivityHeader"]);
                }

                _messageHeaderDecorator = new MessageHeaderDecorator(messageHeaderLevel);


            }
            catch (Exception exception)
            {
                log.Fatal($"Exception while trying to get template: {codekey} for mandator {mandator.Name}", exception);
            }

            // Runs even after a failed template read, in which case _parentCodekey is null and
            // only the own key is tried.
            var template = GetSubjectBodyAndParentKeyTemplate(mandator, _languageID, codekey, _parentCodekey);
            Subject = template.Item1;
            Body = template.Item2;
            _grandparentCodekey = template.Item3;
        }

        /// <summary>
        /// Resolves subject and body in rising precedence: resource strings of parent-or-own key,
        /// resources of the grandparent when the parent is a variant, stored contents of that key
        /// in the language, and last the stored contents of the own key. Example: own "C", parent
        /// "P" with VariantId and parent "G": start with resources of P, replace with resources of
        /// G, then with rows for G and C if present, returning "G" as third item. Without parent:
        /// resources of C, then the row of C, and null as third item.
        /// </summary>
        public static Tuple<string, string, string> GetSubjectBodyAndParentKeyTemplate(Mandator mandator, int languageId, string codekey, string parentCodekey)
        {
            string subject = mandator.ResourceString(languageId, $"MailTemplate.{parentCodekey ?? codekey}.Subject");
            string body = mandator.ResourceString(languageId, $"MailTemplate.{parentCodekey ?? codekey}.Body");

            string grandparentCodekey = null;
            string keyIfNoVariant = codekey;
            try
            {
                // Only a parent key leads to the variant check and the parent contents lookup.
                if (parentCodekey != null)
                {
                    keyIfNoVariant = parentCodekey;

                    // A parent that carries a VariantId is itself a variant, so its own parent
                    // becomes both the returned grandparent key and the key for further lookups.
                    var variantMailTemplate = BOMailTemplates.GetMailTemplate(mandator.Id, parentCodekey);
                    if (variantMailTemplate != null && variantMailTemplate.VariantId != null)
                    {
                        grandparentCodekey = keyIfNoVariant = variantMailTemplate.ParentCodeKey;

                        subject = mandator.ResourceString(languageId, $"MailTemplate.{keyIfNoVariant}.Subject");
                        body = mandator.ResourceString(languageId, $"MailTemplate.{keyIfNoVariant}.Body");
                    }

                    // try to get the language specific subject/body first
                    try
                    {
                        // A failure here is only logged at debug level so the own-key lookup below
                        // still runs.
                        var parentRow = BOMailTemplates.GetTemplateContents(mandator.Id, keyIfNoVariant, languageId);
                        if (parentRow != null)
                        {
                            subject = parentRow["subject"].ToString();
                            body = parentRow["body"].ToString();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Debug($"Exception while trying to get parent template contents (using data from LangSet instead): {codekey} for mandator {mandator.Name}", e);
                    }
                }
                // The own key's stored contents win over everything above whenever a row exists
                // for this language.
                var templateRow = BOMailTemplates.GetTemplateContents(mandator.Id, codekey, languageId);
                if (templateRow != null)
                {
                    subject = templateRow["subject"].ToString();
                    body = templateRow["body"].ToString();
                }
            }
            catch (Exception e)
            {
                log.Debug($"Exception while trying to get template contents (using data from LangSet instead): {codekey} for mandator {mandator.Name}", e);
            }

            return new Tuple<string, string, string>(subject, body, grandparentCodekey);
        }
        #endregion

        #region private/protected variables
        /// <summary>
        /// Four-slot table array, initialised but filled nowhere in this class.
        /// </summary>
        private DataTable[] _recipientsTable = new DataTable[4];
        /// <summary>
        /// Default language until a constructor assigns the caller's value.
        /// </summary>
        private int _languageID = 1031;
        private Dictionary<string, string> _placeholderData = new Dictionary<string, string>();
        /// <summary>
        /// True until the template row says otherwise; a failed template read therefore leaves the
        /// message activated.
        /// </summary>
        private bool _activated = true;
        private bool _checkMailSupportsRecipientAssignment = true;
        private List<System.Guid> _attachmentIds = new List<System.Guid>();
        /// <summary>
        /// MinValue means no scheduled time; CreateMessageForQueuing turns it into a null
        /// DateToSend.
        /// </summary>
        private DateTime _dateToSend = DateTime.MinValue;
        #endregion

        #region RefactoredVeldabexMailMessage
        /// <summary>
        /// Sender comes from the mandator defaults. The base constructor needs a recipient, and the
        /// one given here is removed by To.Clear() below so To starts empty.
        /// </summary>
        public RefactoredVeldabexMailMessage(Mandator mandator, int languageID)
            : base(new System.Net.Mail.MailAddress(mandator.MailDefaultSenderAddress, mandator.MailDefaultSenderFriendlyName), new System.Net.Mail.MailAddress( "x@y.z" )/* empty concept as?!?*/)
        {
            this._mandator = mandator;
            this._languageID = languageID;

            // don't leave MailMessages default recipient "to"
            To.Clear();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Raw subject with placeholders left unfilled; compare MessageSubject.
        /// </summary>
        public string MessageSubjectTemplate
        {
            get
            {
                return this.Subject;
            }
        }

        /// <summary>
        /// Filled anew on every read from the current Subject, the template's placeholder list and
        /// PlacerholderData, so later changes to any of them show up.
        /// </summary>
        public string MessageSubject
        {
            get
            {
                WELRODOR.Utils.StringPatternFiller sub = new StringPatternFiller(this.Subject, this.AllTemplatePlaceholders, this.PlacerholderData);
                return sub.Fill();
            }
        }

        /// <summary>
        /// Same filling as MessageSubject, applied to Body.
        /// </summary>
        public string MessageBody
        {
            get
            {
                WELRODOR.Utils.StringPatternFiller bod = new StringPatternFiller(this.Body, this.AllTemplatePlaceholders, this.PlacerholderData);
                return bod.Fill();
            }
        }

        public string MessageBodyTemplate
        {
            get
            {
                return this.Body;
            }
        }


        #endregion

        #region private methods
        /// <summary>
        /// Only copied into the queued mail; it is not turned into an AlternateView on this
        /// MailMessage.
        /// </summary>
        public string AlternateViewMIME
        {
            get { return this._alternateViewMIME; }
            set { this._alternateViewMIME = value; }
        }


        public string AlternateViewContents
        {
            get { return this._alternateViewContents; }
            set { this._alternateViewContents = value; }
        }

        /// <summary>
        /// Adds a row only if no row with the same email exists; single quotes are doubled so the
        /// address can sit inside the Select filter literal. A null user id is stored as -1 and
        /// empty name fields as the Unknown text. email must not be null, because Replace is called
        /// on it.
        /// </summary>
        private static void AddEntryToRecipientsTable(DataTable recipients, string reason, int? user_id, string logonname, string firstname, string lastname, string email, Gender gender = Gender.none)
        {
            if (recipients.Select("email = '" + email.Replace("'", "''") + "'").Length == 0)
            {
                DataRow newRow = recipients.NewRow();
                newRow["user_id"] = user_id.HasValue ? user_id.Value : -1;
                newRow["logonname"] = string.IsNullOrEmpty(logonname) ? Unknown : (logonname);
                newRow["firstname"] = string.IsNullOrEmpty(firstname) ? Unknown : (firstname);
                newRow["lastname"] = string.IsNullOrEmpty(lastname) ? Unknown : (lastname);
                newRow["email"] = email.Trim();
                newRow["reason"] = reason;
                newRow["gender"] = gender;
                recipients.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Read from the default mandator's resources on every access; HasValue treats a field
        /// holding this text as empty.
        /// </summary>
        private static string Unknown
        { get { return BOMandator.DefaultMandator.ResourceString("AdminTool.General.Unknown"); } }


        /// <summary>
        /// Gets mail addresses that need to be notified for this training (like master trainer)
        /// </summary>
        /// <returns></returns>
        public static string GetNotificationMailAddresses(Mandator mandator, DataRow training, int userId, bool includeAdmins, bool includeTGMs, bool forceIncludeTGMs, bool includeTrainers, bool includeTrainerBosses, bool includeByOrgaRole, bool includeTrainingNotificationAddresses)
        {
            // Convenience overload: starts with no existing table and drops the collected table,
            // returning only the joined address string.
            DataTable addressesCollect;
            return GetNotificationMailAddresses(mandator, training, userId, null, out addressesCollect, includeAdmins, includeTGMs, forceIncludeTGMs, includeTrainers, includeTrainerBosses, includeByOrgaRole, includeTrainingNotificationAddresses);
        }

        /// <summary>
        /// Gets mail addresses that need to be notified for this target group (like target group manager)
        /// </summary>
        /// <returns></returns>
        public static string GetNotificationMailAddresses(Mandator mandator, DataRow training, int? userID, DataTable existingAddressesCollect, out DataTable addressesCollect, bool includeAdmins, bool includeTGMs, bool forceIncludeTGMs, bool includeTrainers, bool includeTrainerBosses, bool includeByOrgaRole, bool includeTrainingNotificationAddresses)
        {
            // training must not be null here; its id comes from a training_id column if the row
            // has one, otherwise from id.
            System.Guid training_id = (training.Table.Columns.Contains("training_id")) ? (System.Guid)training["training_id"] : (System.Guid)training["id"];

            // Caller flags are narrowed by mandator settings. Example: includeTGMs true, mandator
            // not notifying target group managers and forceIncludeTGMs false gives false.
            includeAdmins &= mandator.TrainingsMultiMandator;
            includeTGMs &= mandator.TrainingsNotifyTargetGroupManagers || forceIncludeTGMs;

            DataTable tmpToNotify = null;

            // With a user, that user's own mandator id is sent to the query instead of the given
            // mandator's id; the training id is passed both as module item and as training.
            if (userID.HasValue)
            {
                var userData = BOUser.Select(userID.Value);
                tmpToNotify = GetUsersToNotify(includeAdmins, (Guid)userData["mandator_id"], includeTGMs, userID, training_id, includeTrainers, training_id, includeByOrgaRole);
            }
            else
            {
                tmpToNotify = GetUsersToNotify(includeAdmins, mandator.Id, includeTGMs, null, training_id, includeTrainers, training_id, includeByOrgaRole);
            }

            // Merging into the caller's table means the returned table is that same instance, now
            // also holding the new rows.
            if (existingAddressesCollect != null)
            {
                addressesCollect = existingAddressesCollect;
                addressesCollect.Merge(tmpToNotify);
            }
            else
            {
                addressesCollect = tmpToNotify;
            }

            // add the training notification address(es)
            if (includeTrainingNotificationAddresses && training != null &&
              training["notificationMailAddresses"] != DBNull.Value &&
              !string.IsNullOrEmpty(training["notificationMailAddresses"].ToString()))
                foreach (string mailAddress in training["notificationMailAddresses"].ToString().Split(';'))
                {
                    // Split on ';' with each part trimmed and given a fixed reason text; empty
                    // parts such as after a trailing ';' become rows without '@' and are dropped
                    // by the filter in GetNotificationCCList.
                    var newRow = addressesCollect.NewRow();
                    newRow["reason"] = "Seminaradresse";
                    newRow["email"] = mailAddress.Trim();
                    addressesCollect.Rows.Add(newRow);
                }

            // Mandator-wide trainer notification addresses, added only when trainer bosses are
            // requested and the list is non-empty.
            if (includeTrainerBosses &&
                mandator.TrainingsTrainerNotificationAddresses != null &&
                mandator.TrainingsTrainerNotificationAddresses.Count > 0)
                foreach (string mailAddress in mandator.TrainingsTrainerNotificationAddresses)
                {
                    var newRow = addressesCollect.NewRow();
                    newRow["reason"] = "Traineradresse";
                    newRow["email"] = mailAddress.Trim();
                    addressesCollect.Rows.Add(newRow);
                }

            // filter existing entries from new addresses (paying attention to non-existing reason-column
            return GetNotificationCCList(addressesCollect);
        }

		public static string GetNotificationCCList(System.Data.DataTable usersToNotify)
		{
			List<string> tmp = GetNotificationCCList(usersToNotify, new List<string>(), new List<string>());
			return string.Join(";", tmp.ToArray());
		}

        /// <summary>
        /// Keeps rows whose email contains '@', orders them by reason and reduces them to distinct
        /// emails, then skips any address found in either exclusion list (a null list excludes
        /// nothing). Example: b@x (reason B), a@x (A), a@x (C) and "none" yield [a@x, b@x]. The
        /// table must have email and reason columns for the view's filter and sort.
        /// </summary>
        private static List<string> GetNotificationCCList(DataTable usersToNotify, List<string> mailAddresses2, List<string> mailAddresses3)
        {
            // filter existing entries from new addresses (paying attention to non-existing reason-column
            var orderedRecipientsView = new DataView(usersToNotify, "email LIKE '%@%'", "reason ASC", DataViewRowState.CurrentRows);
            var recipients = orderedRecipientsView.ToTable(true, new string[]{"email"});

            var mailAddresses1 = new List<string>(recipients.Rows.Count);
            foreach (DataRow newRow in recipients.Rows)
            {
                string email = newRow["email"].ToString();
                if (email.Contains("@") && !mailAddresses1.Contains(email) &&
                    (mailAddresses2 == null || !mailAddresses2.Contains(email)) &&
                    (mailAddresses3 == null || !mailAddresses3.Contains(email)))
                {
                    mailAddresses1.Add(email);
                }
            }

            return mailAddresses1;
        }

        /// <summary>
        /// Optional ids become parameters only when present. Invalid flag combinations throw
        /// ApplicationException before the procedure runs, and the finally block closes the
        /// connection on success and on throw. Returns the first result table.
        /// </summary>
        private static DataTable GetUsersToNotify(bool includeAdmins, Guid mandator_id, bool includeTGMs, int? user_id, Guid? moduleItemID, bool includeTrainers, Guid? training_id, bool includeByOrgaRole)
        {
            var dbAccess = new DbAccess();
            try
            {
                var parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@includeAdmins", includeAdmins ? 1 : 0));
                parameters.Add(new SqlParameter("@mandator_id", mandator_id));
                parameters.Add(new SqlParameter("@includeTGMs", includeTGMs ? 1 : 0));

                if (user_id.HasValue)
                {
                    parameters.Add(new SqlParameter("@user_id", user_id.Value));
                }

                if (moduleItemID.HasValue)
                {
                    parameters.Add(new SqlParameter("@moduleItem_id", moduleItemID.Value));
                }

                // Target group managers need a user or a module item to be resolved from.
                if (includeTGMs && !user_id.HasValue && !moduleItemID.HasValue)
                {
                    throw new ApplicationException("When includeTGMs is true, either user_id or moduleItemID or both *must* not be null");
                }

                parameters.Add(new SqlParameter("@includeTrainers", includeTrainers ? 1 : 0));

                if (training_id.HasValue)
                {
                    parameters.Add(new SqlParameter("@training_id", training_id.Value));
                }
                if (includeTrainers && !training_id.HasValue)
                {
                    throw new ApplicationException("When includeTrainers is true, training_id *must* not be null");
                }

                parameters.Add(new SqlParameter("@includeByOrgaRole", includeByOrgaRole ? 1 : 0));
                if (includeByOrgaRole && !user_id.HasValue)
                {
                    throw new ApplicationException("When includeByOrgaRole is true, user_id *must* not be null");
                }

                return dbAccess.GetDataSetRows("sp_GetUsersToNotify", parameters).Tables[0];
            }
            finally
            {
                if (dbAccess != null)
                {
                    dbAccess.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Does nothing unless an item id other than Guid.Empty is set and the item has a tag. Then
        /// it sets the tag placeholder and, per item flag, link placeholders as anchors labelled in
        /// _languageID, so it must run after any language switch. The user's instance link is only
        /// fetched when a user is known and a link will be built.
        /// </summary>
        private void FillGenericPlaceHolders()
        {
            if (_item_id.HasValue && _item_id != System.Guid.Empty)
            {
                var itemData = BOItems.GetItemData(_item_id.Value);
                string tag = DbUtil.GetColumnValue<string>(itemData, BOItems.Columns.Tag);

                if (tag != null)
                {
                    string request = _mandator.BaseExternalUrl;
                    bool isLinkGenerated = DbUtil.GetColumnValue<bool>(itemData, BOItems.Columns.IsLinkGenerated);
                    bool isInfoLinkGenerated = DbUtil.GetColumnValue<bool>(itemData, BOItems.Columns.IsInfoLinkGenerated);
                    string instanceLink = null;

                    if (_userID.HasValue && (isLinkGenerated || isInfoLinkGenerated))
                    {
                        instanceLink = DbUtil.GetColumnValue<string>(BOUser.Select(_userID.Value), BOUser.Columns.InstanceLink);
                    }

                    this.PlacerholderData["tag"] = tag;
                    if (isLinkGenerated)
                    {
                        this.PlacerholderData[PlaceHolderKeys.ItemLink] = string.Format("<a href=\"{0}\">{1}</a>", BOLinks.GenerateLink(tag, _mandator, request, instanceLink, false), _mandator.ResourceString(_languageID, "MailTemplate.AdminTool.Placeholder." + PlaceHolderKeys.ItemLink));
                    }
                    if (isInfoLinkGenerated)
                    {
                        this.PlacerholderData[PlaceHolderKeys.ItemInfoLink] = string.Format("<a href=\"{0}\">{1}</a>", BOLinks.GenerateLink(tag, _mandator, request, instanceLink, true), _mandator.ResourceString(_languageID, "MailTemplate.AdminTool.Placeholder." + PlaceHolderKeys.ItemInfoLink));
                    }
                }
            }
        }

        /// <summary>
        /// False for DBNull, an empty value, or the Unknown text written for missing names.
        /// </summary>
        private bool HasValue(DataRow notificationAddress, string field)
        {
            return !notificationAddress.IsNull(field) && !string.IsNullOrEmpty(notificationAddress[field].ToString()) && !notificationAddress[field].ToString().Equals(Unknown);
        }

        /// <summary>
        /// Each call gets a new Guid and freshly substituted message text, so calling it twice
        /// gives two distinct queue entries. An unset DateToSend becomes null and the state starts
        /// as ToSend.
        /// </summary>
        private QueueMail CreateMessageForQueuing()
        {
            var message = new QueueMail
            {
                AlternateViewContents = AlternateViewContents,
                AlternateViewMIME = AlternateViewMIME,
                AttachmentIds = _attachmentIds,
                CodeKey = _codekey,
                ContextId = this.contextID,
                DateToSend = _dateToSend == DateTime.MinValue ? (DateTimeOffset?)null : new DateTimeOffset(_dateToSend),
                Id = System.Guid.NewGuid(),
                IsActivated = _activated,
                LanguageId = _languageID,
                MandatorId = _mandator.Id,
                Message = CreateSubstitutedMailMessage(),
                RecipientUserId = _userID,
                AdditionalHeaders = _messageHeaderDecorator.GetAdditionalMailHeaders(),
                State = QueuedMailState.ToSend
            };
            return message;
        }

        /// <summary>
        /// Order matters: addresses are replaced first, then the recipient's user and language are
        /// applied, then item placeholders are filled in that language, and last the substituted
        /// message is queued. A non-positive UserId clears _userID.
        /// </summary>
        public void SendAddressedMail(AddressedMail addressedMail, MailRecipient personalisedRecipient = null)
        {
            ClearAndFillAddress(To, addressedMail.To);
            ClearAndFillAddress(CC, addressedMail.CC);
            ClearAndFillAddress(Bcc, addressedMail.Bcc);
            if (personalisedRecipient != null)
            {
                if (personalisedRecipient.UserId > 0)
                {
                    _userID = personalisedRecipient.UserId;
                }
                else
                {
                    _userID = null;
                }
                // Example: message in language 1, recipient in language 2: an unchanged subject
                // and body are reloaded in language 2; if Body was edited, both texts stay and
                // only the language id changes.
                if (personalisedRecipient.LanguageId > 0 && personalisedRecipient.LanguageId != _languageID)
                {
                    if (!string.IsNullOrEmpty(_codekey))
                    {
                        // only a subject and body as the template gives them: a sender's own or edited text stays
                        var current = GetSubjectBodyAndParentKeyTemplate(_mandator, _languageID, _codekey, _parentCodekey);
                        if (Subject == current.Item1 && Body == current.Item2)
                        {
                            var template = GetSubjectBodyAndParentKeyTemplate(_mandator, personalisedRecipient.LanguageId, _codekey, _parentCodekey);
                            Subject = template.Item1;
                            Body = template.Item2;
                        }
                    }
                    _languageID = personalisedRecipient.LanguageId;
                }
            }
            FillGenericPlaceHolders();
            MailEnqueuer.EnqueueMail(CreateMessageForQueuing());
        }

        /// <summary>
        /// Always clears first, so a null source leaves the collection empty.
        /// </summary>
        private void ClearAndFillAddress(MailAddressCollection collection, MailAddressCollection valuesToFill)
        {
            collection.Clear();
            if (valuesToFill != null)
            {
                collection.AddRange(valuesToFill.Cast<MailAddress>());
            }
        }

        /// <summary>
        /// Builds a separate MailMessage with filled subject and body and copies of the three
        /// address lists; attachments and alternate views of this object are not carried over.
        /// </summary>
        private MailMessage CreateSubstitutedMailMessage()
        {
            var mailMessage = new MailMessage
            {
                From = From,
                Subject = MessageSubject,
                Body = MessageBody
            };
            mailMessage.To.AddRange(To.Cast<MailAddress>());
            mailMessage.CC.AddRange(CC.Cast<MailAddress>());
            mailMessage.Bcc.AddRange(Bcc.Cast<MailAddress>());
            return mailMessage;
        }

        /// <summary>
        /// Records the currently set placeholder keys against the same ancestor key used by
        /// AllTemplatePlaceholders; nothing happens without a key.
        /// </summary>
        public void UpdatePlaceholdersDocumentation()
        {
            var codeKey = _grandparentCodekey ?? _parentCodekey ?? _codekey;
            if (!string.IsNullOrEmpty(codeKey))
            {
                BOMailTemplates.UpdatePlaceholders(codeKey, new List<string>(PlacerholderData.Keys));
            }
        }

        public Guid? ContextID
        {
            get
            {
                return contextID;
            }
            set
            {
                contextID = value;
            }
        }

        /// <summary>
        /// AttachmentIds is handed to the queued mail as it stands when CreateMessageForQueuing
        /// runs.
        /// </summary>
        public List<System.Guid> AttachmentIds
        {
            get { return _attachmentIds; }
            set { _attachmentIds = value; }
        }

        public DateTime DateToSend
        {
            get { return _dateToSend; }
            set { _dateToSend = value; }
        }

        #region public properties
        /// <summary>
        /// Assigning null clears the current dictionary instead of storing null, so the getter
        /// never returns null; assigning a dictionary replaces the reference, so later changes to
        /// it by the caller show up here.
        /// </summary>
        public Dictionary<string, string> PlacerholderData
        {
            get { return _placeholderData; }
            set 
            {
                if (value == null)
                    _placeholderData.Clear();
                else
                    _placeholderData = value;
            }
        }
        #endregion
        #endregion // Endof VeldabexMailMessage

        /// <summary>
        /// Returns false only for an empty string or one without '@'. A single address is added
        /// untrimmed; in a ';' list each part with '@' is trimmed and added, others are skipped.
        /// True is returned even if individual adds failed, since AddMailAddress only logs those.
        /// </summary>
        public bool AddToMailAddressCollection(MailAddressCollection addresses, string address)
        {
            if (string.IsNullOrEmpty(address) || !address.Contains("@"))
            {
                log.WarnFormat("AddToMailAddressCollection was called with address = {0}", address);
                return false;
            }

            if (!address.Contains(";"))
            {
                AddMailAddress(addresses, address);
            }
            else
            {
                foreach (string mailAddress in address.Split(';'))
                {
                    if (!string.IsNullOrEmpty(mailAddress) && mailAddress.Contains("@"))
                    {
                        AddMailAddress(addresses, mailAddress.Trim());
                    }
                }
            }

            return true;
        }

        private bool AddMailAddress(MailAddressCollection addressCollection, string address)
        {
            return AddMailAddress(addressCollection, address, null);
        }

        /// <summary>
        /// The collection name for the log is found by comparing references with To, CC and Bcc;
        /// for any other collection it stays null. A parse failure in Add is logged and reported as
        /// false instead of thrown.
        /// </summary>
        private bool AddMailAddress(MailAddressCollection addressCollection, string address, string collectionName)
        {
            if (collectionName == null)
            {
                if (addressCollection == To)
                    collectionName = "To";
                else if (addressCollection == CC)
                    collectionName = "CC";
                else if (addressCollection == Bcc)
                    collectionName = "BCC";
            }

            try
            {
                addressCollection.Add(address);
                return true;
            }
            catch (System.Exception exception)
            {
                log.Fatal(string.Format("Invalid {0}-address: {1} for mail-template: {2} (mandator: {3})", collectionName, address, _codekey, _mandator.Name), exception);
                return false;
            }
        }

        public static bool IsMailAddressValid(string mailAddress, bool supportMultipleAddresses = true)
        {
            if (!mailAddress.Contains(";") || !supportMultipleAddresses)
            {
                return CheckMailAddress(mailAddress);
            }
            else
            {
                foreach (string address in mailAddress.Split(';'))
                {
                    if (!string.IsNullOrEmpty(address) && address.Contains("@"))
                    {
                        if (!CheckMailAddress(address.Trim()))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// An address counts as valid when adding it to To, CC and a standalone
        /// MailAddressCollection throws no exception and the trimmed text contains no space; any
        /// exception gives false.
        /// </summary>
        private static bool CheckMailAddress(string mailAddress)
        {
            var mailMessage = new System.Net.Mail.MailMessage();
            var mailAddressCollection = new System.Net.Mail.MailAddressCollection();

            try
            {
                mailAddress = mailAddress.Trim();
                mailMessage.To.Add(mailAddress);
                mailMessage.CC.Add(mailAddress);

                mailAddressCollection.Add(mailAddress);
                mailAddressCollection.Add(mailAddress);

                // No whitespace in email addresses allowed
                if (mailAddress.Contains(" "))
                {
                    return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a new one-off table per call and returns a detached row from it; user id and
        /// email stay DBNull when not supplied, while missing names become the Unknown text.
        /// </summary>
        private DataRow ConvertUserDataToRow(UserBasicDetails userData)
        {
            var newRow = new DataTable("Recipients")
            {
                Columns =
                {
                    { UserDataColumns.UserId, typeof(int) },
                    { UserDataColumns.LogonName, typeof(string) },
                    { UserDataColumns.Firstname, typeof(string) },
                    { UserDataColumns.Lastname, typeof(string) },
                    { UserDataColumns.Email, typeof(string) },
                    { UserDataColumns.LanguageId, typeof(int) },
                    { UserDataColumns.Gender, typeof(int) }
                }
            }.NewRow();

            if (userData.UserId.HasValue)
            {
                newRow[UserDataColumns.UserId] = userData.UserId;
            }
            if (!string.IsNullOrEmpty(userData.BusinessEmail))
            {
                newRow[UserDataColumns.Email] = userData.BusinessEmail;
            }
            newRow[UserDataColumns.LogonName] = string.IsNullOrEmpty(userData.Logon) ? Unknown : userData.Logon;
            newRow[UserDataColumns.Firstname] = string.IsNullOrEmpty(userData.FirstName) ? Unknown : userData.FirstName;
            newRow[UserDataColumns.Lastname] = string.IsNullOrEmpty(userData.LastName) ? Unknown : userData.LastName;
            newRow[UserDataColumns.LanguageId] = userData.LanguageId;
            newRow[UserDataColumns.Gender] = (int)userData.Gender;
            return newRow;
        }

        /// <summary>
        /// Shared static logger used by the static helpers and the instance methods alike.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(RefactoredVeldabexMailMessage));

        // Auxiliary classes

        private class UserDataColumns
        {
            /// <summary>
            /// Column names for the rows built by ConvertUserDataToRow.
            /// </summary>
            public static readonly string UserId = "user_id";
            public static readonly string LogonName = "login";
            public static readonly string Firstname = "firstname";
            public static readonly string Lastname = "lastname";
            public static readonly string Email = "email";
            public static readonly string LanguageId = "language_id";
            public static readonly string Gender = "gender";
        }

        /// <summary>
        /// Integer values stored in the template columns: 0 None, 1 To, 2 CC, 3 BCC.
        /// </summary>
        public enum ReceipientType
        {
            None = 0, To, CC, BCC
        }
    }
}
