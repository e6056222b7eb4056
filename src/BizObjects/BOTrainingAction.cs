/*
 * Records actions on a training (booking, cancelling, inviting, attendance and others) for one
 * user, a list of users or none, and sends the matching notification mails and calendar
 * invitations. A caller builds a BOTrainingAction around a Training snapshot of the training row,
 * sets properties such as Reason, Subject and attachments, then calls ExecuteAction. ExecuteAction
 * picks the single-user, list or info-mail path and finishes with the training-wide cancellation
 * step. Each mail step combines a training context, a placeholder combiner and a mail sender.
 * Static helpers check free seats per organisational unit, filter uploaded users, write actions
 * through stored procedures and build list tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using System.Text;
using Dapper;
using log4net;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Mail.Senders;
using Veldabex.BizObjects.Mapper.PrintTemplates;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using static Veldabex.BizObjects.Mail.AppointmentMailsICS;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Holds the mandator, executing user, action type and training for one action run. The chosen
    /// constructor decides whether _userID, _userIDs or neither is set, and that choice alone
    /// steers ExecuteAction. Public properties such as Reason, Subject, attachment lists and
    /// session codes must be assigned before ExecuteAction, because the database entry and every
    /// mail read them during the run.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class BOTrainingAction
    {
        /// <summary>
        /// Generator key under which ExecuteSendInfo registers its mail burst; every info mail of
        /// one run shares the resulting burst id.
        /// </summary>
        public const string GENERATOR_CODEKEY = "AdminTrainingsUserList.SendInfo";

        /// <summary>
        /// Supplies sender defaults, the ICS reminder hours and the mandator id for every context.
        /// </summary>
        private Mandator _mandator;
        /// <summary>
        /// The person performing the action; in most mails this user is also the recipient whose
        /// language is used.
        /// </summary>
        private AppUser _appUser;
        /// <summary>
        /// Its enum name is formatted into template code keys and into the action code key stored
        /// by RegisterTrainingAction, so it selects both the database action and the mail texts.
        /// </summary>
        private ActionType _actionType;
        /// <summary>
        /// Set only by the single-user constructor; when non-null, ExecuteAction takes the
        /// single-user path and ignores the list.
        /// </summary>
        private int? _userID;
        /// <summary>
        /// Set only by the dictionary constructor from the keys of the user-to-OU map; users are
        /// processed in the order the dictionary enumerates its keys.
        /// </summary>
        private List<int> _userIDs;

        private Training _training;
        /// <summary>
        /// When true, SendICSNotification skips users without a stored mail address instead of
        /// building an invitation with a null address.
        /// </summary>
        private bool _ignoreMissingMailAddresses;

        /// <summary>
        /// Defaults to true but every constructor overwrites it; when false,
        /// ExecuteActionWithListOfUsers still registers each action but sends no mails.
        /// </summary>
        private bool _sendEmailNotifications = true;

        /// <summary>
        /// Together with _onlyNotifyResponsible this steers ExecuteSendInfo and SendInfoMail;
        /// _onlyNotifyUsers also suppresses the BCC lookup for personal info mails.
        /// </summary>
        private bool _onlyNotifyUsers;
        private bool _onlyNotifyResponsible;

        /// <summary>
        /// Shared logger; mail failures that are caught are reported here as warnings or errors
        /// instead of stopping the action.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTrainingAction));

        /// <summary>
        /// Used by the info-mail path as the custom subject and as the subject stored on the mail
        /// burst.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Free text stored with the action only when non-empty and placed into mail contexts; the
        /// info-mail path also uses it as the custom body.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Stored with the action when non-empty and passed to the item-booking context of generic
        /// confirmation mails.
        /// </summary>
        public string Expectations { get; set; }

        /// <summary>
        /// Copied onto the booking context in SendGenericConfirmationMail; the other mails built
        /// here do not read it.
        /// </summary>
        public string UrlRoot { get; set; }

        /// <summary>
        /// Keyed by user id; RegisterTrainingAction sends a user's code as the session-code
        /// parameter only when the map holds that user.
        /// </summary>
        public Dictionary<int, string> VirtualClassroomSessionCodes
        {
            get => this._virtualClassroomSessionCodes;
            set => this._virtualClassroomSessionCodes = value;
        }
        public Dictionary<int, string> VirtualSessionLinks
        {
            get => this._virtualSessionLinks;
            set => this._virtualSessionLinks = value;
        }
        private Dictionary<int, string> _virtualClassroomSessionCodes = new Dictionary<int, string>();
        private Dictionary<int, string> _virtualSessionLinks = new Dictionary<int, string>();

        /// <summary>
        /// Maps each user id to the organisational unit booked for; the private
        /// RegisterTrainingAction reads it for BOOK and WAS_PRESENT.
        /// </summary>
        public Dictionary<int, Guid?> BookingOus
        {
            get => this._bookingOus;
            set => this._bookingOus = value;
        }
        private Dictionary<int, Guid?> _bookingOus = new Dictionary<int, Guid?>();

        /// <summary>
        /// Files attached to every mail that uses a TrainingActionAttachmentGenerator;
        /// GetMailBurstID also joins the names with ", " into the burst record.
        /// </summary>
        public List<Guid> AttachmentFileIDs
        {
            get => this._attachmentFileIDs;
            set => this._attachmentFileIDs = value;
        }
        private List<Guid> _attachmentFileIDs = new List<Guid>();

        public List<string> AttachmentFileNames
        {
            get => this._attachmentFileNames;
            set => this._attachmentFileNames = value;
        }
        private List<string> _attachmentFileNames = new List<string>();

        /// <summary>
        /// Sent as 1 or 0 with every action registered through this instance.
        /// </summary>
        public bool NoCreditpoints { get; set; }

        /// <summary>
        /// Optional generated list files handed to every attachment generator alongside
        /// AttachmentFileIDs.
        /// </summary>
        public Guid? AttachmentFileIDParticipantsList { get; set; }
        public Guid? AttachmentFileIDExpectationsList { get; set; }
        public Guid? AttachmentFileIDOvernighList { get; set; }

        /// <summary>
        /// Read-only snapshot of a training row plus its workflow; the constructor copies the
        /// columns this class needs, tolerates some optional columns and keeps the full row for ICS
        /// building and placeholder contexts.
        /// </summary>
        public class Training
        {
            private Guid _id;
            private Guid? _organizerId;
            private int? _bufferBefore;
            private int? _bufferAfter;
            private string _title;
            private DataRow _fullData;
            private BOTraining.WorkflowType _workflow;
            private DateTime _startDate;
            private DateTime _endDate;
            private string _tag;
            private string _externalLinkLabel;

            public Guid Id => this._id;

            public Guid? OrganizerId => this._organizerId;

            /// <summary>
            /// Both sender lookups go through the organizer's organisational unit signature and
            /// fall back to a mandator default address and friendly name; the ICS variant below
            /// uses the separate ICS default pair, so calendar invitations can come from another
            /// address.
            /// </summary>
            public MailAddress GetOrganizerSenderMail(Mandator mandator)
            {
                return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(mandator.Id, this._organizerId,
                    mandator.MailDefaultOrganizerAddress, mandator.MailDefaultOrganizerFriendlyName).OUMailAddress;
            }
            public MailAddress GetICSOrganizerSenderMail(Mandator mandator)
            {
                return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(mandator.Id, this._organizerId,
                    mandator.MailDefaultOrganizerAddressICS, mandator.MailDefaultOrganizerICSFriendlyName).OUMailAddress;
            }

            public int? BufferBefore => this._bufferBefore;

            public int? BufferAfter => this._bufferAfter;

            public string Title => this._title;

            public DataRow FullData => this._fullData;

            public BOTraining.WorkflowType Workflow => this._workflow;

            public DateTime StartDate => this._startDate;

            public DateTime EndDate => this._endDate;

            public string Tag => this._tag;

            public string ExternalLink { get; set; }

            public string ExternalLinkLabel => this._externalLinkLabel;

            public bool IsMicroTraining { get; private set; }

            public bool IsMsTeams { get; private set; }

            public bool IsVirtual { get; private set; }

            public Guid InvitationMailTemplateId { get; private set; }

            public Guid? EventFeedbackId { get; private set; }

            /// <summary>
            /// Required columns are titleForLearners, bufferBefore, bufferAfter, startDate,
            /// endDate, tag and the micro-training and IsMsTeams columns; reading a missing one
            /// throws. organizer_id, id or training_id, the invitation template, the external link
            /// pair, eventFeedback_id and isVirtual are optional.
            /// </summary>
            public Training(DataRow fullData, BOTraining.WorkflowType workflow)
            {
                this._fullData = fullData;

                // organizer_id stays null when the column is missing or DBNull; otherwise the
                // value must be a Guid for the cast.
                if (fullData.Table.Columns.Contains("organizer_id") && !this._fullData.IsNull("organizer_id"))
                    this._organizerId = (Guid)this._fullData["organizer_id"];

                // id wins over training_id, so rows from either query shape work; if neither
                // column exists, Id stays Guid.Empty.
                if (this._fullData.Table.Columns.Contains("id"))
                    this._id = (Guid)this._fullData["id"];
                else if (this._fullData.Table.Columns.Contains("training_id"))
                    this._id = (Guid)this._fullData["training_id"];

                this._title = fullData["titleForLearners"].ToString();
                this._bufferBefore = CommonHelper.GetInt(fullData["bufferBefore"]);
                this._bufferAfter = CommonHelper.GetInt(fullData["bufferAfter"]);
                // An empty or DBNull start leaves _startDate at DateTime.MinValue; an empty end
                // falls back to the start, so an event without an end date gets EndDate equal to
                // StartDate.
                if (!string.IsNullOrEmpty(this._fullData["startDate"].ToString()))
                    this._startDate = (DateTime)this._fullData["startDate"];
                if (!string.IsNullOrEmpty(this._fullData["endDate"].ToString()))
                    this._endDate = (DateTime)this._fullData["endDate"];
                else
                    this._endDate = this._startDate;
                this._workflow = workflow;
                this._tag = fullData["tag"].ToString();
                // Without the column, InvitationMailTemplateId stays Guid.Empty, which
                // CalculateMailTemplateCodeKey treats as no custom invitation template.
                if (fullData.Table.Columns.Contains("invitationMailTemplate_id"))
                    this.InvitationMailTemplateId = CommonHelper.GetGuid(fullData["invitationMailTemplate_id"]);

                // Both link columns must exist before either is read; each value is set only when
                // not DBNull and stays null otherwise.
                if (fullData.Table.Columns.Contains("externalLink") &&
                    fullData.Table.Columns.Contains("externalLinkLabel"))
                {
                    if (!this._fullData.IsNull("externalLink"))
                        this.ExternalLink = this._fullData["externalLink"].ToString();
                    if (!this._fullData.IsNull("externalLinkLabel"))
                        this._externalLinkLabel = this._fullData["externalLinkLabel"].ToString();
                }

                if (fullData.Table.Columns.Contains("eventFeedback_id"))
                    EventFeedbackId = CommonHelper.GetGuidNullable(_fullData["eventFeedback_id"]);
                else
                    EventFeedbackId = null;

                IsMicroTraining = CommonHelper.GetBool(fullData[BOTraining.Columns.IsMicroTraining], false);
                IsMsTeams = CommonHelper.GetBool(fullData[BOTraining.Columns.IsMsTeams], false);
                // Unlike the two flags above, isVirtual is optional and counts as false when the
                // column is absent.
                IsVirtual = fullData.Table.Columns.Contains("isVirtual") && CommonHelper.GetBool(fullData["isVirtual"], false);
            }
        }

        /// <summary>
        /// Flags enum: every member after Unknown is a distinct power of two, so several reasons
        /// combine into one value with bitwise OR and can be tested separately; Unknown is zero and
        /// therefore passes any HasFlag test.
        /// </summary>
        [Serializable]
        [Flags]
        public enum TrainingActionDenyReason
        {
            Unknown = 0x00,
            /// <summary>Kein Datensatz</summary>
            NoData = 0x01,
            /// <summary>Training geschlossen</summary>
            IsClosed = 0x02,
            /// <summary>Training abgesagt</summary>
            IsCancelled = 0x04,
            /// <summary>Keine Platz mehr verfügbar</summary>
            NotEnoughPlaces = 0x08,
            /// <summary>Falscher Status</summary>
            WronStatus = 0x10,
            /// <summary>Rolle/Funktion nicht gegeben</summary>
            NoRoleFunction = 0x20,
            MissingTrainingData = 0x40,
            TrainingNotFound = 0x80,
            TrainingClosed = 0x100,
            TrainingIsClosed = 0x200,
            TrainingCancelled = 0x400,
            TrainingIsCancelled = 0x800,
            TrainingHasNoWaitlist = 0x1000,
            ExecutingUserNoFunction2 = 0x2000,
            UserMissingFunction = 0x4000,
            UserMissingOrganisationalUnitId = 0x8000,
            UserBookingNotBookable = 0x10000,
            SelectedUsersExceedWaitlistMax = 0x20000,
            SelectedUsersHaveWrongState = 0x40000,
        }

        /// <summary>
        /// Members take consecutive values starting at zero, but their names matter more here:
        /// ToString builds template keys such as AdminTool.Inhalt.Trainings.UserList.BOOK and the
        /// stored action code key, so renaming a member changes which template and database action
        /// are used.
        /// </summary>
        [Serializable]
        public enum ActionType
        {
            NoAction = 0,
            BOOK,
            WAIT,
            CANCEL,
            RESET,
            INVITE,
            INVITE_ACK,
            PARTICIPATED,
            PARTICIPATED_CANCEL,
            WAS_PRESENT,
            SENDINFO,
            NOTE,          // Administrative Notiz
            TRAINING_CLOSE,
            TRAINING_CANCEL,
            PRINT_CERTIFICATES,		// Teilnahmebescheingung drucken
            DELETE_FROM_WAITINGLIST,
            // Following actions are actions performed by the user
            USER_DELETE_SELF_FROM_WAITINGLIST,
            USER_PUT_SELF_TO_WAITINGLIST,
            USER_CANCEL_SELF_BOOKING,
            USER_SELF_BOOKING,
            BOOKING_APPROVALS,
            USER_CONFIRM_INVITATION,
            /// <summary>
            /// Restores the user state into the booked training, but proper courier and seat adjustments needs to be made
            /// </summary>
            USER_RESET_CANCEL_STATUS,
            /// <summary>
            /// Changes participation type, if supported (not all modules support this action)
            /// </summary>
            USER_PARTICIPATION_TYPE_CHANGE,
            ADD
        }

        [Serializable]
        public enum TrainingActionPageMode
        {
            ChangeStatus = 0,
            SendInvitations,
            SendInfos,
            PrintCertificates,
            EditNote,
            CancelTraining
        }

        /// <summary>
        /// Leaves both _userID and _userIDs null, so ExecuteAction then only runs the training-wide
        /// step; the two other constructors chain here and then set the user selection.
        /// </summary>
        public BOTrainingAction(Mandator mandator, AppUser appUser, ActionType actionType, Training training, bool sendEmailNotifications, bool ignoreMissingMailAddresses, bool onlyNotifyUsers, bool onlyNotifyResponsible)
        {
            _mandator = mandator;
            _appUser = appUser;
            _actionType = actionType;
            _training = training;

            _sendEmailNotifications = sendEmailNotifications;
            _ignoreMissingMailAddresses = ignoreMissingMailAddresses;

            _onlyNotifyUsers = onlyNotifyUsers;
            _onlyNotifyResponsible = onlyNotifyResponsible;
        }

        /// <summary>
        /// Single-user variant; BookingOus keeps its empty default unless the caller assigns it.
        /// </summary>
        public BOTrainingAction(Mandator mandator, AppUser appUser, ActionType actionType, int userID, Training training, bool sendEmailNotifications, bool ignoreMissingMailAddresses, bool onlyNotifyUsers, bool onlyNotifyResponsible)
            : this(mandator, appUser, actionType, training, sendEmailNotifications, ignoreMissingMailAddresses, onlyNotifyUsers, onlyNotifyResponsible)
        {
            _userID = userID;
        }

        /// <summary>
        /// The map's keys become the user list and the map itself becomes BookingOus, so booking
        /// OUs come from the same source as the users.
        /// </summary>
        public BOTrainingAction(Mandator mandator, AppUser appUser, ActionType actionType, Dictionary<int, Guid?> userOUs, Training training, bool sendEmailNotifications, bool ignoreMissingMailAddresses, bool onlyNotifyUsers, bool onlyNotifyResponsible)
            : this(mandator, appUser, actionType, training, sendEmailNotifications, ignoreMissingMailAddresses, onlyNotifyUsers, onlyNotifyResponsible)
        {
            this._bookingOus = userOUs;
            this._userIDs = userOUs.Keys.ToList();
            this._bookingOus = userOUs;
        }

        /// <summary>
        /// Führt die Aktion aus:
        ///   - Speichern in der Datenbank
        ///   - EMail versenden
        /// </summary>
        public void ExecuteAction()
        {
            // The single id takes precedence over the list. A list with SENDINFO only sends info
            // mails and registers nothing, while any other action on a list is registered per
            // user.
            if (_userID != null)
                ExecuteActionWithSingleUser();
            else if (_userIDs != null)
                if (_actionType == ActionType.SENDINFO)
                    ExecuteSendInfo();
                else
                    ExecuteActionWithListOfUsers();

            // Runs after whichever user path was taken, in every case, but acts only for
            // TRAINING_CANCEL.
            ExecuteActionWithoutUsers();
        }

        private void ExecuteActionWithoutUsers()
        {
            // Room and media cancellation mails go out only if the training has rooms or media
            // respectively, so either, both or neither may be sent.
            if (_actionType == ActionType.TRAINING_CANCEL)
            {
              if (BOTrainingLocations.GetRoomsForTraining(this._training.Id).Rows.Count > 0)
                  SendConfirmationMailRoomsCanceled();
              if (BOTrainingLocations.GetMediaForItem(this._training.Id).Rows.Count > 0)
                  SendConfirmationMailMediaCanceled();
            }
        }

        private void ExecuteActionWithSingleUser()
        {
            // An invitation acknowledgement is recorded as performed by the mandator's script user
            // and answered with the INVITE_ACK mail; every other single-user action is recorded as
            // performed by the current user.
            if (_actionType == ActionType.INVITE_ACK)
            {
                RegisterTrainingAction(_userID.Value, _appUser.Mandator.ScriptUser.UserId);
                SendConfirmationMail();
            }
            else
            {
                // Eintragen in Datenbank
                RegisterTrainingAction(_userID.Value, _appUser.UserId);

                SendMailParticipantAction();
            }
        }

        private void SendConfirmationMail()
        {
            // The recipient object carries only the current user's language; _userID is passed to
            // SendEmail and also becomes the attachment generator's user.
            var userMailRecipient = new MailRecipient { LanguageId = _appUser.LanguageId };
            var context = new TrainingModelContext(_training, _training.Id, _mandator.Id, _appUser.UserId, _actionType, _userID, _userIDs, Reason, string.Empty,
                _userID, trainingId: _training.Id, organizerId: _training.OrganizerId);
            var templateEval = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingEventMailFactory(false), new ActionExecutingUser());
            var sentMail = new CoordinatedMailSender("AdminTool.Inhalt.Trainings.UserList.INVITE_ACK", context, templateEval, null);
            var attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);

            sentMail.SendEmail(userMailRecipient, null, _userID, null, null, attachmentGenerator);
        }

        /// <summary>
        /// Sends a mail from the Command template and a mail from the User.Command template, both
        /// with the acting user's id and language, and for BOOK or CANCEL a calendar invitation as
        /// well.
        /// </summary>
        private void SendMailParticipantAction()
        {
            // Starts with the current user's language and switches to the subject user's
            // Language_ID when a single id is set; only the ICS mail below uses this value.
            int languageId = _appUser.LanguageId;

            if (_userID != null)
            {
                DataRow whenUserIDRow = BOUser.SelectByID(_userID.Value);
                languageId = CommonHelper.GetInt(whenUserIDRow["Language_ID"], _appUser.LanguageId);
            }

            DataRow trainingRow = _training.FullData;
            // Example: a BOOK action gives Learner.Trainings.Main.Command.BOOK here and
            // Learner.Trainings.Main.User.Command.BOOK for the second mail below.
            string templateCodeWhenUser = $"Learner.Trainings.Main.Command.{_actionType.ToString()}";

            TrainingModelContext actionUserContext = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs, this.Reason, string.Empty,
                this._appUser.UserId, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
            MessagePlaceholderCombiner<ITrainingModelContext> actionUserTemplateEval = new MessagePlaceholderCombiner<ITrainingModelContext>(actionUserContext, new TrainingModelMailFactory(), new ActionExecutingUser());
            CoordinatedMailSender sentMail = new CoordinatedMailSender(templateCodeWhenUser, actionUserContext, actionUserTemplateEval, null);
            TrainingActionAttachmentGenerator actionUserAttachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);

            MailRecipient actionUserRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
            sentMail.SendEmail(actionUserRecipient, null, this._appUser.UserId, null, null, actionUserAttachmentGenerator);

            string templateCodeToUser = $"Learner.Trainings.Main.User.Command.{this._actionType.ToString()}";

            // Unlike the first context, this one omits the affected-user argument; reason,
            // training and attachments are the same.
            TrainingModelContext userContext = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs, this.Reason, String.Empty, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
            MessagePlaceholderCombiner<ITrainingModelContext> userTemplateEval = new MessagePlaceholderCombiner<ITrainingModelContext>(userContext, new TrainingModelMailFactory(), new ActionExecutingUser());
            CoordinatedMailSender sentMail2 = new CoordinatedMailSender(templateCodeToUser, userContext, userTemplateEval, null);
            TrainingActionAttachmentGenerator userAttachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);

            MailRecipient userRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
            sentMail2.SendEmail(userRecipient, null, this._appUser.UserId, null, null, userAttachmentGenerator);

            // no mail-address check as this is no externally tracked veldabex-mail. This means the mail would not be sent to the webadmins-queue
            if (_actionType == ActionType.BOOK || _actionType == ActionType.CANCEL)
            {
                // Building or sending the calendar invitation is wrapped so that a failure is only
                // logged, leaving the registered action and the two mails already sent in place.
                try
                {
                    // BOOK maps to an iCalendar REQUEST and CANCEL to CANCEL, giving the keys
                    // Process.Inhalt.Trainings.UserList.BOOK.ICS.REQUEST or
                    // Process.Inhalt.Trainings.UserList.CANCEL.ICS.CANCEL.
                    var eventMethod = _actionType == ActionType.BOOK ? Method.REQUEST : Method.CANCEL;
                    string templateCodeEvent = $"Process.Inhalt.Trainings.UserList.{(_actionType == ActionType.BOOK ? "BOOK" : "CANCEL")}.ICS.{eventMethod.ToString()}";

                    // The event location is the subject user's bare join link (asHtml false), or
                    // empty when no single user is set.
                    string eventLocationText = _userID.HasValue ? GetVirtualSessionLink(_userID.Value, false) : string.Empty;

                    // The method parameter in the MIME type marks the alternate body as a calendar
                    // invitation, for example text/calendar; method=REQUEST.
                    string eventContentType = $"text/calendar; method={eventMethod.ToString()}";
                    // The invitation is addressed to the acting user's mail, sent from the ICS
                    // organizer address and carries the mandator's reminder hours.
                    string eventCalendarBody =
                        AppointmentMailsICS.BuildICSItemFromTraining(trainingRow, eventMethod, _appUser.Email,
                            _training.GetICSOrganizerSenderMail(_mandator).Address, eventLocationText, _mandator.TrainingNotificationsEmailICSReminderHoursBeforeStart);

                    TrainingModelContext icsInvitationContext = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                        this.Reason, String.Empty, this._appUser.UserId, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
                    MessagePlaceholderCombiner<ITrainingModelContext> icsInvitationTemplateEval = new MessagePlaceholderCombiner<ITrainingModelContext>(icsInvitationContext, new TrainingEventMailFactory(true), new ActionExecutingUser());

                    CoordinatedMailSender sentMail3 = new CoordinatedMailSender(templateCodeEvent, icsInvitationContext, icsInvitationTemplateEval, null);
                    MailRecipient icsInvitationRecipient = new MailRecipient { LanguageId = languageId };
                    // Unlike the two mails above, no attachment generator is passed here.
                    sentMail3.SendEmail(icsInvitationRecipient, null, this._appUser.UserId, eventContentType, eventCalendarBody);
                }
                catch (Exception ex)
                {
                    log.Warn("Could not send ICS mail to: " + this._appUser.Email, ex);
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless the row's isVirtual value is true, the user has a stored
        /// session code and the virtual classroom API builds a non-empty join URL. With asHtml the
        /// URL is wrapped in an anchor labelled with a localized resource text; ICS callers pass
        /// false to get the bare URL. FullData must contain an isVirtual column for this lookup.
        /// </summary>
        private string GetVirtualSessionLink(int user_id, bool asHtml = true)
        {
            string virtualSessionJoinLink = string.Empty;
            if (CommonHelper.GetBool(this._training.FullData["isVirtual"], false))
            {
                string sessionCode = BOTraining.GetTrainingEventUserSessionCode(user_id, this._training.Id);
                if (!string.IsNullOrEmpty(sessionCode))
                {
                    IVirtualClassRoomAPI vtrApi = VirtualClassRoomAPIFactory.CreateAPI(_mandator, _appUser);
                    virtualSessionJoinLink = vtrApi.BuildJoinURL(sessionCode);
                    if (!String.IsNullOrEmpty(virtualSessionJoinLink) && asHtml == true)
                    {
                        virtualSessionJoinLink = "<a href='" + virtualSessionJoinLink + "'>" + _appUser.ResourceString("MailTemplate.AdminTool.Label.virtualSessionLink") + "</a>";
                    }
                }
            }
            return virtualSessionJoinLink;
        }

        /// <summary>
        /// Registers one mail burst up front so all info mails of this run share its id. Each user
        /// gets a personal mail, or, when only responsible persons are notified, the user's
        /// notification addresses are merged into one table that is mailed once after the loop, so
        /// an address shared by several users gets a single mail.
        /// </summary>
        private void ExecuteSendInfo()
        {
            //collect all infomail-address in the DataTable mailAddresses. With it all infomail will
            //be send at the same time. Else every time another email is sent, another empty infomail
            //will be generated and sent
            DataTable mailAddresses = null;

            Guid burstID = GetMailBurstID();
            foreach (int userID in _userIDs)
            {
                // A personal mail is sent unless _onlyNotifyResponsible is set without
                // _onlyNotifyUsers: both false gives user mails, only the responsible flag set
                // gives address collection.
                if (!_onlyNotifyResponsible || _onlyNotifyUsers) //only send info to users
                {
                    SendInfoMail(userID, burstID);
                }
                else
                {
                    // The table goes in and comes back through the out parameter, so each call
                    // extends the rows of earlier iterations; it stays null if no call happens.
                    RefactoredVeldabexMailMessage.GetNotificationMailAddresses(_mandator, _training.FullData, userID, mailAddresses, out mailAddresses, false, false, false, false, false, false, true);
                }
            }
            if (mailAddresses != null)
            {
                SendInfoMail(mailAddresses, burstID);
            }
        }

        /// <summary>
        /// Gets the users which are eligible and should execute the ExecuteActionUsersUpload function
        /// </summary>
        public static List<TrainingActionUserStatus> GetUsersForExecuteActionUsersUpload(AppUser currentUser, List<UserBasicDetails> usersFromFile, TrainingEventBasicModel trainingModel)
        {
        // Kept users exist in the database, belong to the training (unless micro-training), have a
        // business mail when IsMsTeams is set, are not cancelled and map to an action type; after
        // validation they are kept only with a booking organisational unit, again unless
        // micro-training.
        List<int> usersForTrainingAction = new List<int>();
            // An empty upload returns an empty list with a warning; every later rejection also
            // just logs, where needed, and skips the record.
            if (!usersFromFile.Any())
            {
                log.Warn("Provided list of imported usernames is empty");
                return new List<TrainingActionUserStatus>();
            }

            List<int> trainingMappedUserIdList = BOItems.GetAllUsersIdsAvailableForTraining(trainingModel.Id.Value);

            // Uses the database time rather than the local clock, so past or future is judged on
            // the same time source as stored bookings.
            var isPast = trainingModel.StartDate < Database.GetDatabaseTime();
            var isMicroTraining = trainingModel.IsMicroTraining;
            var msTeams = trainingModel.IsMsTeams;

            foreach (var userRecord in usersFromFile)
            {
                if (string.IsNullOrWhiteSpace(userRecord.Logon))
                    continue;

                if (userRecord.UserId == null)
                {
                    log.Warn("Uploaded user " + userRecord.Logon + " from the file is not found in the database in mandator " + currentUser.Mandator.Name);
                    continue;
                }

                var userId = userRecord.UserId.Value;

                // Micro-trainings skip the mapping check.
                if (!isMicroTraining && !trainingMappedUserIdList.Contains(userId))
                {
                    log.Warn("Uploaded user " + userRecord.Logon + " from the file is not assigned to the training " + trainingModel.Title);
                    continue;
                }

                if (msTeams && String.IsNullOrEmpty(userRecord.BusinessEmail))
                {
                    log.Warn("Uploaded user " + userRecord.Logon + " from the file does not have a business email address");
                    continue;
                }

                // The status comes from a database function; a result that does not parse as an
                // enum name counts as S70_FULL.
                BOTraining.BookingStatus currentBookingStatus = GetUserLastTrainingBookingStatus(currentUser.MandantId, trainingModel.Id.Value, userId);

                // Cancelled users are never re-booked by an upload.
                if (currentBookingStatus == BOTraining.BookingStatus.S60_CANCELLED)
                {
                  log.Warn(String.Format("User {0} has S60_CANCELLED training booking status for the training {1}", userRecord, trainingModel.Title));
                  continue;
                }

            // Past trainings and micro-trainings are both treated as passed, so their users are
            // set to present; users with no resulting action are skipped.
            ActionType? actionType = CalculateTrainingActionTypeForUploadFile(currentBookingStatus, isPast || isMicroTraining);
            if (actionType == null)
                continue;

            usersForTrainingAction.Add(userId);

            }

            // Skips the validation query when no user qualifies.
            if (usersForTrainingAction.Count == 0)
            {
                return new List<TrainingActionUserStatus>();
            }

            Result<List<TrainingActionUserStatus>> usersForValidationResult = BOTraining.GetUsersForTrainingForValidation(trainingModel.Id.Value, usersForTrainingAction, currentUser.Mandator.TrainingsMultiMandator);

            // A failed validation result yields an empty list rather than an error.
            return usersForValidationResult.Success ? usersForValidationResult.Value.Where(u => isMicroTraining || u.BookingOrganisationUnitId.HasValue).ToList() : new List<TrainingActionUserStatus>();
        }


        /// <summary>
        /// For an upcoming training S20_BOOKABLE, S27_IS_WAITING and S70_FULL give BOOK and any
        /// other status gives null. For a passed training every status whose enum value lies below
        /// S82_WAS_PRESENT gives WAS_PRESENT; S82_WAS_PRESENT itself and higher values give null.
        /// </summary>
        private static ActionType? CalculateTrainingActionTypeForUploadFile(BOTraining.BookingStatus currentBookingStatus, bool isTrainingPassed)
        {
            ActionType? actionType = null;

            // For past trainings all users have to be set as attended 
            if (!isTrainingPassed)
            {
                switch (currentBookingStatus)
                {
                    case BOTraining.BookingStatus.S20_BOOKABLE:
                    case BOTraining.BookingStatus.S27_IS_WAITING:
                    case BOTraining.BookingStatus.S70_FULL:
                        actionType = ActionType.BOOK;
                        break;
                }
            }

            if (isTrainingPassed && currentBookingStatus < BOTraining.BookingStatus.S82_WAS_PRESENT)
            {
                actionType = ActionType.WAS_PRESENT;
            }

            return actionType;
        }

        /// <summary>
        /// Stores the subject, reason, attachment names joined by ", " and the database time, so
        /// files a.pdf and b.pdf are recorded as "a.pdf, b.pdf".
        /// </summary>
        private Guid GetMailBurstID()
        {
            //get the mail-burst-object from the table MailTransfer
            Guid burstID = BOMailBurst.RegisterMailBurst(_mandator.Id, null, GENERATOR_CODEKEY, Subject, Reason, String.Join(", ", AttachmentFileNames), Database.GetDatabaseTime(), true, _training.Id);
            return burstID;
        }

        /// <summary>
        /// Loads the user's row, turning DBNull fields into empty strings and a missing gender into
        /// Gender.none, so the mail carries the user's own name, logon, gender and language,
        /// falling back to the acting user's language.
        /// </summary>
        private void SendInfoMail(int userID, Guid burstID)
        {
            DataRow userData = BOUser.SelectByID(userID);
            string email = String.Empty, firstname = String.Empty, lastname = String.Empty, logon = string.Empty;
            Gender gender = Gender.none;
            if (userData["email"] != DBNull.Value) email = userData["email"].ToString();
            if (userData["firstname"] != DBNull.Value) firstname = userData["firstname"].ToString();
            if (userData["lastname"] != DBNull.Value) lastname = userData["lastname"].ToString();
            if (userData["descUserCn"] != DBNull.Value) logon = userData["descUserCn"].ToString();
            if (userData["gender"] != DBNull.Value) gender = (Gender)CommonHelper.GetInt(userData["gender"].ToString(), 0);
            int languageId = CommonHelper.GetInt(userData["Language_ID"], _appUser.LanguageId);

            string templateCodeWhenUser = "AdminTool.Inhalt.Trainings.UserList.Notification";

            // BCC addresses are only looked up when users are not the sole audience; an empty
            // result becomes null so the sender gets null rather than an empty string.
            string bccs = null;
            if (!_onlyNotifyUsers)
            {
                //get all bcc addresses
                bccs = RefactoredVeldabexMailMessage.GetNotificationMailAddresses(_mandator, _training.FullData, userID, true, true, false, true, false, true, true);

                if (bccs.Length == 0) //no mail addresses found
                {
                    bccs = null;
                }
            }

            //check if this user has valid email. Note that this can be null or have a non-null value but be null, if the
            //user did not define an email address - because the email-address was stored as System.DBNull
            if (email != null && email.Contains("@"))
            {
                // Appends the {attachment} placeholder token to the admin-written body text.
                string modifiedReason = Reason + "{attachment}";

                // The context is built with an empty reason, and AffectedUserDetails carries the
                // recipient's data so user placeholders refer to this user rather than the acting
                // one.
                TrainingModelContext commandContext = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                    string.Empty, string.Empty, userID, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
                commandContext.AffectedUserDetails = new UserBasicDetails
                {
                    BusinessEmail = email,
                    UserId = userID,
                    LanguageId = languageId,
                    FirstName = firstname,
                    LastName = lastname,
                    Logon=logon,
                    Gender = gender
                };

                MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(commandContext, new TrainingEventMailFactory(true), new ActionExecutingUser());
                // Receives the template key, the custom Subject, the modified body, the user's
                // address, the BCC list and the burst id.
                CustomSubjectBodyMailSender sentMail = new CustomSubjectBodyMailSender(templateCodeWhenUser, commandContext, placeholders, Subject, modifiedReason, email, bccs, burstID);

                MailRecipient userRecipient = new MailRecipient { LanguageId = languageId, UserId = userID, FirstName = firstname, LastName = lastname, Logon=logon, Gender = gender };
                TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
                sentMail.SendEmail(userRecipient, null, userID, null, null, attachmentGenerator);
            }
            else
            {
                // Users whose address lacks "@" get no mail; the numbered format arguments make
                // the warning read action, training, then user.
                log.WarnFormat("No {1} sent for training {2} because user {0} has no valid email address", userID, _actionType.ToString(), _training.Id);
            }
        }

        /// <summary>
        /// Sends one mail per distinct address from the collected table; DBNull, empty or "@"-less
        /// addresses are logged and skipped. The set compares ordinally, so addresses that differ
        /// only in case each get a mail.
        /// </summary>
        private void SendInfoMail(DataTable mailAddresses, Guid burstID)
        {
            HashSet<string> mailToAddressSet = new HashSet<string>();
            string templateCodeWhenUser = "AdminTool.Inhalt.Trainings.UserList.Notification";
            string modifiedReason = Reason + "{attachment}";

            string email = null;
            foreach (DataRow currentRow in mailAddresses.Rows)
            {
                if (!currentRow.IsNull("email"))
                {
                    email = currentRow["email"].ToString();
                    //check if this user has valid email
                    if (!string.IsNullOrEmpty(email) && email.Contains("@"))
                    {
                        //only send one mail per mail-address
                        if (!mailToAddressSet.Contains(email))
                        {
                            // The context has no affected user, so placeholders resolve against
                            // the acting user and training only, and the user id passed to
                            // SendEmail is null.
                            TrainingModelContext trainingModelContext = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                                this.Reason, String.Empty, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
                            MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(trainingModelContext, new TrainingModelMailFactory(), new ActionExecutingUser());
                            CustomSubjectBodyMailSender sentMail = new CustomSubjectBodyMailSender(templateCodeWhenUser, trainingModelContext, placeholders, Subject, modifiedReason, email, string.Empty, burstID);

                            MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
                            TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
                            sentMail.SendEmail(notificationRecipient, null, null, null, null, attachmentGenerator);

                            // Recorded after sending, so a later row with the same address is
                            // skipped.
                            mailToAddressSet.Add(email);
                        }
                    }
                    else
                    {
                        // GetDataRowContents dumps every column of the rejected row into the
                        // warning.
                        log.WarnFormat("No {0} sent for training {2} because of invalid notification address: {1}", _actionType.ToString(), GetDataRowContents(currentRow), _training.Id);
                    }
                }
                else
                {
                    log.WarnFormat("No {0} sent for training {1} because there was no mail-address to send to (other recipients may have worked)", _actionType.ToString(), _training.Id);
                }
            }
        }

        /// <summary>
        /// For each user the action is written to the database first and then, if notifications are
        /// on, mails are chosen by action type; other action types, such as WAIT, are registered
        /// without a per-user mail. After the loop INVITE sends one trainer notification and
        /// WAS_PRESENT one presence mail per mandator.
        /// </summary>
        private void ExecuteActionWithListOfUsers()
        {
            foreach (int userID in _userIDs)
            {
                // Eintragen in Datenbank
                RegisterTrainingAction(userID, _appUser.UserId);

                if (_sendEmailNotifications)
                {
                    switch (_actionType)
                    {
                        // BOOK sends the user confirmation, a calendar REQUEST, a preconditions
                        // warning for push-workflow trainings whose user is still blocked by a
                        // prerequisite, then the admin mail of the participant's OU.
                        case ActionType.BOOK:
                            SendGenericConfirmationMail(userID);
                            SendICSNotification(userID, _training.Id);
                            if (_training.Workflow == BOTraining.WorkflowType.Push && !HasMetPreconditions(_training.Id, userID)) SendTestNotPassedMail(userID);
                            // send mail notification to administrators of participant ou
                            SendGenericConfirmationMailForAdmins(userID, "AdminTool.Inhalt.Trainings.UserList.BOOK.Admin");
                            break;

                        // Both cancellation kinds send a calendar CANCEL, because
                        // SendICSNotification maps every action except BOOK to CANCEL.
                        case ActionType.CANCEL:
                            SendGenericConfirmationMail(userID);
                            SendICSNotification(userID);
                            // send mail notification to administrators of participant ou
                            SendGenericConfirmationMailForAdmins(userID, "AdminTool.Inhalt.Trainings.UserList.CANCEL.Admin");
                            break;

                        case ActionType.TRAINING_CANCEL:
                            SendGenericConfirmationMail(userID);
                            SendICSNotification(userID);
                            // send mail notification to administrators of participant ou
                            SendGenericConfirmationMailForAdmins(userID, "AdminTool.Inhalt.Trainings.UserList.TRAINING_CANCEL.Admin");
                            break;

                        // RESET informs admins only for push-workflow trainings.
                        case ActionType.RESET:
                            SendGenericConfirmationMail(userID);
                            if (_training.Workflow == BOTraining.WorkflowType.Push)
                            {
                                // send mail notification to administrators of participant ou
                                SendGenericConfirmationMailForAdmins(userID, "AdminTool.Inhalt.Trainings.UserList.RESET.Admin");
                            }
                            break;
                        case ActionType.INVITE:
                            SendGenericConfirmationMail(userID);
                            // send mail notification to administrators of participant ou
                            SendGenericConfirmationMailForAdmins(userID, "AdminTool.Inhalt.Trainings.UserList.INVITE.AdminNotification");
                            break;

                        default:
                            break;
                    }
                }
            }

            // These mails concern the whole list and are sent once, after every user has been
            // registered.
            if (_sendEmailNotifications)
            {
                switch (_actionType)
                {
                    case ActionType.INVITE:
                        SendTrainerNotificationInvitation();
                        break;

                    case ActionType.WAS_PRESENT:
                        SendPresenceMail(_userIDs);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the booking context in the affected user's language, falling back to the acting
        /// user's, lets GetTrainingMailRecipientData resolve the recipient and sends with the key
        /// from CalculateMailTemplateCodeKey. If the recipient cannot be resolved the error is
        /// logged without throwing, so the remaining users are still processed.
        /// </summary>
        private void SendGenericConfirmationMail(int userId)
        {
            string mailTemplate = CalculateMailTemplateCodeKey();

            var userData = BOUser.SelectByID(userId);
            var languageId = CommonHelper.GetInt(userData["Language_ID"], _appUser.LanguageId);

            // users will always be given the language as requested by the veldabex-user
            TrainingItemBookingContext context = new TrainingItemBookingContext(userId, languageId, _training.Id, 0, _appUser,
                            Reason,Expectations, BOTraining.OvernightOption.NotSpecified, null, null, null, _mandator,
                trainingId: this._training.Id, organizerId: this._training.OrganizerId) { UrlRoot = this.UrlRoot };
            var templateEval = new MessagePlaceholderCombiner<ITrainingActionContext>(context, new TrainingMailFactory(), new ActionExecutingUser());
            if (_actionType == ActionType.INVITE)
                templateEval.ForcePlaceholder("attachmentInvitation");
            CoordinatedMailSender sentMail = new CoordinatedMailSender(mailTemplate, context, templateEval,null);

            Result<MailRecipient> receiverResult = BOTraining.GetTrainingMailRecipientData(context);
            if (receiverResult.Success)
            {
                // With a user list _userID is null, so the generator receives the acting user's
                // id, not the loop's user.
                TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
                sentMail.SendEmail(receiverResult.Value, null, userId, null, null, attachmentGenerator);
            }
            else
            {
                log.Error(receiverResult.Error);
            }
        }

        /// <summary>
        /// For INVITE, a custom invitation template on the training supplies its own code key;
        /// otherwise the key is the fixed prefix plus the action name, e.g.
        /// AdminTool.Inhalt.Trainings.UserList.CANCEL.
        /// </summary>
        private string CalculateMailTemplateCodeKey()
        {
            if (_actionType == ActionType.INVITE && _training.InvitationMailTemplateId != Guid.Empty)
            {
                return BOMailTemplates.GetTemplate(_training.InvitationMailTemplateId)[BOMailTemplates.Columns.Codekey].ToString();
            }

            return string.Format("AdminTool.Inhalt.Trainings.UserList.{0}", _actionType);
        }

        /// <summary>
        /// Returns null when the user has no INVITE action identifier; otherwise urlRoot plus the
        /// anonymous acknowledgement page with the identifier as id, so urlRoot must end with a
        /// slash.
        /// </summary>
        public static string GetConfirmationLink(string urlRoot, Guid trainingId, int userId)
        {
            Guid? invitationGuid = GetInvitationIdentifier(trainingId, userId);
            return invitationGuid != null ? urlRoot + "Anonym/AcknowledgeTrainingInvitation.aspx?id=" + invitationGuid.ToString() : null;
        }

        /// <summary>
        /// Returns null without both coordinates. One trailing slash is trimmed from baseUrl, and
        /// "/" alone becomes empty, before the map page path is appended; commas become dots, so
        /// 48,13 is sent as 48.13. zoom defaults to 14.
        /// </summary>
        public static string GetLocationMapLink(string baseUrl, string latitude, string longitude, int zoom = 14)
        {
            if (String.IsNullOrEmpty(latitude) || String.IsNullOrEmpty(longitude))
            {
                return null;
            }

            if (baseUrl.EndsWith("/")) //cut off trailing /
            {
                baseUrl = baseUrl.Length > 1 ? baseUrl.Substring(0, baseUrl.Length - 1) : string.Empty;
            }

            return baseUrl + "/LearnerDesktop/Content/FullPageMap.aspx?mlat=" + latitude.Replace(',', '.') + "&mlon=" + longitude.Replace(',', '.') + "&zoom=" + zoom;
        }

        /// <summary>
        /// Mails the admin template named by key with the affected user's first and last name on
        /// the context; the recipient object only sets the acting user's language. Unlike the other
        /// senders, the attachment generator gets the affected user's id.
        /// </summary>
        private void SendGenericConfirmationMailForAdmins(int userID, string key)
        {
            DataRow userData = BOUser.SelectByID(userID);

            TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                this.Reason, string.Empty, userID, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
            context.AffectedUserDetails = new UserBasicDetails { UserId = userID, FirstName = userData["firstname"].ToString(), LastName = userData["lastname"].ToString() };
            MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingEventMailFactory(false), new ActionExecutingUser());

            CoordinatedMailSender sentMail = new CoordinatedMailSender(key, context, placeholders, null);

            MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
            TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(userID, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
            sentMail.SendEmail(notificationRecipient, null, userID, null, null, attachmentGenerator);
        }

        /// <summary>
        /// Lists the prerequisites the user still lacks, from FillFailedPreconditions, in the
        /// PreconditionsNotMet template; the language falls back to the mandator default rather
        /// than the acting user's language.
        /// </summary>
        private void SendTestNotPassedMail(int userID)
        {
            DataRow userData = BOUser.SelectByID(userID);
            var preconditionNotMetText = FillFailedPreconditions(_mandator.Id, _training.Id, userID);
            var languageId = CommonHelper.GetInt(userData["Language_ID"], _appUser.Mandator.DefaultLanguageId);

            TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                this.Reason, string.Empty, userID, preconditions: preconditionNotMetText, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
            MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingEventMailFactory(true), new ActionExecutingUser());

            CoordinatedMailSender sentMail = new CoordinatedMailSender("AdminTool.Inhalt.Trainings.UserList.BOOK.PreconditionsNotMet", context, placeholders, null);

            MailRecipient notificationRecipient = new MailRecipient { LanguageId = languageId };
            TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
            sentMail.SendEmail(notificationRecipient, null, userID, null, null, attachmentGenerator);
        }

        /// <summary>
        /// Sends the INVITE trainer notification once per run; participants is the literal
        /// "Trainers", no affected user is set and _userID, null for lists, goes to SendEmail.
        /// </summary>
        private void SendTrainerNotificationInvitation()
        {
            TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                                                    this.Reason, string.Empty, null, preconditions: string.Empty, participants: "Trainers", trainer: string.Empty, trainingId: this._training.Id, organizerId: this._training.OrganizerId);

            MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingModelMailFactory(), new ActionExecutingUser());

            CoordinatedMailSender sentMail = new CoordinatedMailSender("AdminTool.Inhalt.Trainings.UserList.INVITE.TrainerNotification", context, placeholders, null);

            MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
            TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_userID != null ? _userID.Value : this._appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
            sentMail.SendEmail(notificationRecipient, null, this._userID, null, null, attachmentGenerator);
        }

        /// <summary>
        /// A null answer from the module lookup counts as met; only an explicit true means blocked.
        /// </summary>
        public static bool HasMetPreconditions(Guid training_id, int userID)
        {
            bool? isBlockedByPrecondition = BOModules.Instance.IsModuleItemBlockedByPrecondition(userID: userID, moduleItem_id: training_id);
            return !(isBlockedByPrecondition != null && (bool)isBlockedByPrecondition);
        }

        /// <summary>
        /// Groups blocking items under their module title and starts a new heading whenever the
        /// title differs from the previous row, so rows must arrive sorted by module to get one
        /// heading per module. Example: rows (M1, A), (M1, B), (M2, C) give a blank line, M1, "-
        /// A", "- B", a blank line, M2, "- C".
        /// </summary>
        public static string FillFailedPreconditions(Guid mandator_id, Guid training_id, int userID)
        {
            string currentModuleTitle = null;
            var builder = new StringBuilder();

            foreach (DataRow preconditionEntry in BOModules.Instance.GetBlockingModuleItems(mandator_id, null, userID, training_id).Rows)
            {
                if (currentModuleTitle != preconditionEntry["moduleTitleForLearners"].ToString())
                {
                    currentModuleTitle = preconditionEntry["moduleTitleForLearners"].ToString();
                    builder.AppendLine();
                    builder.AppendLine(currentModuleTitle);
                }

                builder.AppendLine("- " + preconditionEntry["itemTitleForLearners"]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Sends a calendar REQUEST for BOOK and CANCEL for every other action, in the user's
        /// language and with the user's bare join link as location. A user without a stored address
        /// is skipped when _ignoreMissingMailAddresses is true; otherwise the invitation is built
        /// with a null attendee address.
        /// </summary>
        private void SendICSNotification(int userID, Guid? trainingId = null)
        {
            DataRow userData = BOUser.SelectByID(userID);
            Method eventMethod = _actionType == ActionType.BOOK ? Method.REQUEST : Method.CANCEL;
            string templateCodeEvent = $"Process.Inhalt.Trainings.UserList.{(_actionType == ActionType.BOOK ? "BOOK" : "CANCEL")}.ICS.{eventMethod.ToString()}";

            int languageId = CommonHelper.GetInt(userData["Language_ID"], _appUser.LanguageId);

            string email;
            // check if user has valid email
            if (userData["email"] != DBNull.Value && !String.IsNullOrEmpty(userData["email"].ToString()))
            {
                email = userData["email"].ToString();
            }
            else if (_ignoreMissingMailAddresses)
            {
                return;
            }
            else
            {
                email = null;
            }

            // The bare URL is used because the text goes into the calendar item rather than HTML.
            string eventLocationText = GetVirtualSessionLink(userID, false);


            string eventContentType = $"text/calendar; method={eventMethod.ToString()}";
            string eventCalendarBody = AppointmentMailsICS.BuildICSItemFromTraining(_training.FullData, eventMethod, email,
                _training.GetICSOrganizerSenderMail(_mandator).Address, eventLocationText, _mandator.TrainingNotificationsEmailICSReminderHoursBeforeStart);
            TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                this.Reason, string.Empty, userID, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
            MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingEventMailFactory(true), new ActionExecutingUser());

            CoordinatedMailSender sentMail = new CoordinatedMailSender(templateCodeEvent, context, placeholders, null);
            MailRecipient notificationRecipient = new MailRecipient { LanguageId = languageId };
            sentMail.SendEmail(notificationRecipient, null, userID, eventContentType, eventCalendarBody);
        }

        /// <summary>
        /// Groups attendees by their mandator and sends one WAS_PRESENT admin mail per mandator, so
        /// three users from mandator A and one from B give two mails. Each group's participants
        /// placeholder holds one localized line per user ending in "&lt;br&gt;\n"; the context uses
        /// the group's mandator id and the acting user's name as trainer.
        /// </summary>
        private void SendPresenceMail(List<int> users)
        {
            string templateCodeWhenUser = "AdminTool.Inhalt.Trainings.UserList.WAS_PRESENT.Admin";

            Dictionary<Guid, List<int>> companyDictionary = new Dictionary<Guid, List<int>>();
            foreach (int userID in users)
            {
                DataRow userData = BOUser.SelectByID(userID);
                // mandator_id must hold a Guid; the cast throws on DBNull.
                Guid mandatorID = (Guid)userData["mandator_id"];
                if (!companyDictionary.ContainsKey(mandatorID))
                {
                    companyDictionary[mandatorID] = new List<int>();
                }
                companyDictionary[mandatorID].Add(userID);
            }

            foreach (Guid mandatorID in companyDictionary.Keys)
            {
                List<int> companyUsers = companyDictionary[mandatorID];

                StringBuilder tableBuilder = new StringBuilder();
                foreach (int userID in companyUsers)
                {
                    DataRow userData = BOUser.SelectByID(userID);
                    tableBuilder.AppendFormat(_appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.WAS_PRESENT.Admin.ParticipantsListEntry") + "<br>\n", userData["firstname"] + " " + userData["lastname"]);
                }
                TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, mandatorID, this._appUser.UserId, this._actionType, this._userID, companyUsers,
                    this.Reason, string.Empty, preconditions: string.Empty, participants: tableBuilder.ToString(), trainer: this._appUser.Name, trainingId: this._training.Id, organizerId: this._training.OrganizerId);
                MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingModelMailFactory(), new ActionExecutingUser());

                CoordinatedMailSender sentMail = new CoordinatedMailSender(templateCodeWhenUser, context, placeholders, null);

                MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
                TrainingActionAttachmentGenerator attachmentGenerator = new TrainingActionAttachmentGenerator(_appUser.UserId, this._training.Id, this.AttachmentFileIDs, this.AttachmentFileNames, this.AttachmentFileIDParticipantsList, this.AttachmentFileIDExpectationsList, this.AttachmentFileIDOvernighList);
                sentMail.SendEmail(notificationRecipient, null, null, null, null, attachmentGenerator);
            }
        }

        /// <summary>
        /// Notifies about cancelled media with the Training.MediaRequest template, "-" as
        /// participants text and the location id as the context's item id. Any exception is logged
        /// and does not leave ExecuteAction.
        /// </summary>
        private void SendConfirmationMailMediaCanceled()
        {
            try
            {
                if (_training.FullData["trainingLocation_id"] == null) return;

                string templateCodeWhenUser = "Training.MediaRequest";
                string noParticipantsDefaultText = "-";
                TrainingModelContext context = new TrainingModelContext(this._training, CommonHelper.GetGuid(_training.FullData["trainingLocation_id"]), this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                                                        this.Reason, noParticipantsDefaultText, trainingId: this._training.Id, organizerId: this._training.OrganizerId);

                MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingModelMailFactory(), new ActionExecutingUser());

                CoordinatedMailSender sentMail = new CoordinatedMailSender(templateCodeWhenUser, context, placeholders, null);

                MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };
                sentMail.SendEmail(notificationRecipient);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Builds the ICS CANCEL content for the training's location and sends it as the alternate
        /// view of the Training.CanceledRooms mail; exceptions are logged and swallowed as in the
        /// media variant.
        /// </summary>
        private void SendConfirmationMailRoomsCanceled()
        {
            try
            {
                if (_training.FullData["trainingLocation_id"] == null) return;

                string templateCodeWhenUser = "Training.CanceledRooms";
                TrainingModelContext context = new TrainingModelContext(this._training, this._training.Id, this._mandator.Id, this._appUser.UserId, this._actionType, this._userID, this._userIDs,
                                                        this.Reason, "", trainingId: this._training.Id, organizerId: this._training.OrganizerId);

                MessagePlaceholderCombiner<ITrainingModelContext> placeholders = new MessagePlaceholderCombiner<ITrainingModelContext>(context, new TrainingModelMailFactory(), new ActionExecutingUser());
                string eventContentType = null, eventMail = null;
                ICSNotification notification = BOTrainingLocations.CreateICSNotificationStringsFromTrainingModel(_appUser, Method.CANCEL, CommonHelper.GetGuid(_training.FullData["trainingLocation_id"].ToString()), context);
                eventContentType = notification.AlternateViewMIME;
                eventMail = notification.AlternateViewContents;

                CoordinatedMailSender sentMail = new CoordinatedMailSender(templateCodeWhenUser, context, placeholders, null);
                    MailRecipient notificationRecipient = new MailRecipient { LanguageId = this._appUser.LanguageId };

                    sentMail.SendEmail(notificationRecipient, null, null, eventContentType, eventMail);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        ///<summary>
        ///Diese Funktion trägt die Aktion in die Datenbank ein.
        /// </summary>
        private Guid RegisterTrainingAction(int subjectUserId, int actionByUserId, BOTraining.HybridParticipation? hybridParticipation = null)
        {
            // Stays null except for BOOK and WAS_PRESENT, which take the user's OU from
            // BookingOus; a user missing from that map makes the indexer throw
            // KeyNotFoundException.
            Guid? organisationUnitId = null;

            // Cancelling removes the user's direct assignment and resets the overnight choice to
            // NotSpecified before the action is stored.
            if (_actionType == ActionType.CANCEL)
            {
                BOUserItemAssignment.DeleteDirectAssignment(subjectUserId, _training.Id);

                BOTraining.SaveOvernightOption(_training.Id, subjectUserId, null, null, BOTraining.OvernightOption.NotSpecified);
            }

            // A reset also removes the training from the user's favourites if it is one.
            if (_actionType == ActionType.RESET)
            {
                if (BOLearnerFavorites.IsUserItemFavorite(subjectUserId, _training.Id))
                {
                    BOLearnerFavorites.DeleteLearnerFavorite(subjectUserId, _training.Id);
                }
            }

            if (_actionType == ActionType.BOOK || _actionType == ActionType.WAS_PRESENT)
            {
                organisationUnitId = BookingOus[subjectUserId];
            }

            // Entry in table user_item_t
            return RegisterTrainingAction(
                subjectUserId, actionByUserId, _actionType, this._training.Id, Reason, Expectations,
                NoCreditpoints, this.VirtualClassroomSessionCodes, organisationUnitId, hybridParticipation);
        }

        /// <summary>
        /// Diese Funktion trägt die Aktion in die Datenbank ein. Sie ist public, können Trainings manipuliert werden ohne BOTrainingAction zu instanzieren.
        /// </summary>
        public static Guid RegisterTrainingAction(int subjectUserId, int actionByUserId, ActionType actionType, Guid training_id, string reason, string expectations, bool noCreditpoints, Dictionary<int, string> virtualClassroomSessionCodes, Guid? organisationUnitId = null, BOTraining.HybridParticipation? hybridParticipation = null, int? educationTime = null)
        {
            // TRAINING_CANCEL is stored under the CANCEL code key, so the database sees both as a
            // cancellation; every other action is stored under its own enum name.
            string actionCodeKey = actionType.ToString();
            if (actionType == ActionType.TRAINING_CANCEL)
            {
                actionCodeKey = ActionType.CANCEL.ToString();
            }

            // Entry in table user_item_t
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> attributes = new List<SqlParameter>();
            attributes.Add(new SqlParameter("@user_id", subjectUserId));
            attributes.Add(new SqlParameter("@training_id", training_id));
            attributes.Add(new SqlParameter("@noCreditpoints", noCreditpoints ? 1 : 0));
            attributes.Add(new SqlParameter("@educationTime", (object)educationTime));

            attributes.Add(new SqlParameter("@actionBy_user_id", actionByUserId));

            attributes.Add(new SqlParameter("@actionCodeKey", actionCodeKey.ToString()));

            // Reason, expectations and the session code are left out of the call entirely when
            // empty or absent for this user.
            if (!String.IsNullOrEmpty(reason))
                attributes.Add(new SqlParameter("@reason", reason));

            if (!String.IsNullOrEmpty(expectations))
                attributes.Add(new SqlParameter("@expectations", expectations));

            if (virtualClassroomSessionCodes != null && virtualClassroomSessionCodes.ContainsKey(subjectUserId))
                attributes.Add(new SqlParameter("@viteroSessionCode", virtualClassroomSessionCodes[subjectUserId]));

            attributes.Add(new SqlParameter("@createdReason_id", 8));

            attributes.Add(new SqlParameter("@organisationUnit_id", (object)organisationUnitId));

            if (hybridParticipation != null) attributes.Add(new SqlParameter("@hybridParticipation", hybridParticipation));

            DataSet ds = null;
            try
            {
                // Returns the Identifier of the first returned row, or Guid.Empty when no table
                // comes back. The finally block disposes the data set, closes the connection and
                // clears stored search results even when the procedure throws.
                ds = dbAccess.GetDataSetRows("sp_RegisterTrainingAction", attributes);
                if (ds != null && ds.Tables.Count > 0)
                {
                    return (Guid)ds.Tables[0].Rows[0]["Identifier"];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
                dbAccess.CloseConnection();
                BOSearch.DeleteSearchResultsPhysical();
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Asks the database function for the user's status code and parses it by enum name; a null
        /// or unknown name yields S70_FULL.
        /// </summary>
        public static BOTraining.BookingStatus GetUserLastTrainingBookingStatus(Guid mandator_id, Guid training_id, int user_id)
        {
            DynamicParameters parameters = new DynamicParameters(new { mandator_id, training_id, user_id });

            using (var conn = new SqlConnection(Database.SqlConnString))
            {
                conn.Open();
                return Enum.TryParse(conn.QueryFirstOrDefault<string>("SELECT dbo.fn_GetTrainingStatusCodeForUser(@mandator_id, @training_id, @user_id)", parameters, commandTimeout: Database.CommandTimeout), out BOTraining.BookingStatus result) ? result : BOTraining.BookingStatus.S70_FULL;
            }
        }

        public static Guid? GetInvitationIdentifier(Guid training_id, int user_id)
        {
            return GetActionIdentifier(training_id, user_id, ActionType.INVITE);
        }

        /// <summary>
        /// Returns the identifier stored for this user, training and action code, or null when no
        /// table comes back or the identifier is DBNull; the connection is closed in every case.
        /// </summary>
        public static Guid? GetActionIdentifier(Guid training_id, int user_id, ActionType actionType)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> attributes = new List<SqlParameter>();
            attributes.Add(new SqlParameter("@user_id", user_id));
            attributes.Add(new SqlParameter("@training_id", training_id));
            attributes.Add(new SqlParameter("@actionCodeKey", actionType.ToString()));

            DataSet ds = null;
            try
            {
                ds = dbAccess.GetDataSetRows("sp_GetActionIdentifier", attributes);
                if (ds != null && ds.Tables.Count > 0 && !ds.Tables[0].Rows[0].IsNull("Identifier"))
                {
                    return (Guid)ds.Tables[0].Rows[0]["Identifier"];
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                }
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Formats every column as "name: value, " and keeps the trailing separator, e.g. "email: ,
        /// user_id: 5, ".
        /// </summary>
        private string GetDataRowContents(DataRow dataRow)
        {
            StringBuilder dataRowString = new StringBuilder();
            foreach (DataColumn column in dataRow.Table.Columns)
            {
                dataRowString.Append(column.ColumnName).Append(": ").Append(dataRow[column.ColumnName]).Append(", ");
            }
            return dataRowString.ToString();
        }

        /// <summary>
        /// Loads the address and joins the non-empty parts into HTML: title and a break, street and
        /// number and a break, then country, zip and town separated by spaces, e.g. "T&lt;br&gt;S
        /// 4&lt;br&gt;C 1000 City". An address flagged IsEmpty returns an empty string.
        /// </summary>
        public static string FillPlaceholderParkingAddress(Guid parkingAddress)
        {
            BOOrganisationUnits.Address address = new BOOrganisationUnits.Address();
            address.Id = parkingAddress;
            address.LoadDataFromDatabase();
            string title = address.Title;
            string street = address.StreetName;
            string streetNo = address.StreetNumber;
            string country = address.Country;
            string zip = address.ZipCode;
            string city = address.Town;

            string parkingAddessHtml = String.Format("{0}{1}{2}{3}{4}"
                            , String.IsNullOrEmpty(title) ? "" : title + "<br>"
                            , String.IsNullOrEmpty(street) && String.IsNullOrEmpty(streetNo) ? "" : street + " " + streetNo + "<br>"
                            , String.IsNullOrEmpty(country) ? "" : country + " "
                            , String.IsNullOrEmpty(zip) ? "" : zip + " "
                            , String.IsNullOrEmpty(city) ? "" : city);
            return address.IsEmpty ? "" : parkingAddessHtml;
        }

        /// <summary>
        /// Uses the acting user as the overnight guest.
        /// </summary>
        public static string GetOvernightStay(Guid training_id, AppUser appuser)
        {
            return GetOvernightStay(training_id, appuser, appuser.UserId);
        }

        /// <summary>
        /// Returns empty when no user id is given or no overnight row exists. With both dates the
        /// localized caption is filled with the two formatted dates; if either is empty, the "None"
        /// caption is used. Exceptions are logged and the text set so far is returned, so a
        /// placeholder failure does not stop a mail.
        /// </summary>
        public static string GetOvernightStay(Guid training_id, AppUser appuser, int? userId)
        {
            string overnightStay = String.Empty;
            try
            {
                if (userId != null)
                {
                    DataTable overnightDateResult = BOHotels.GetOvernightDateForTrainingUser(training_id, userId);
                    if (overnightDateResult.Rows.Count > 0)
                    {
                        if (overnightDateResult.Rows[0]["overnightStartDate"] != null && overnightDateResult.Rows[0]["overnightStartDate"].ToString().Length > 0
                            && overnightDateResult.Rows[0]["overnightEndDate"] != null && overnightDateResult.Rows[0]["overnightEndDate"].ToString().Length > 0)
                            overnightStay = String.Format(appuser.ResourceString("AdminTool.Hotels.Caption.OvernightDate"), appuser.GetDateTimeString(overnightDateResult.Rows[0], "overnightStartDate"), appuser.GetDateTimeString(overnightDateResult.Rows[0], "overnightEndDate"));
                        else
                            overnightStay = appuser.ResourceString("AdminTool.Hotels.Caption.OvernightDate.None");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {overnightstay}", ex);
            }

            return overnightStay;
        }

        /// <summary>
        /// With a training id, parking addresses come from the event's hotels; otherwise from the
        /// given hotel ids. Every hotel after the first adds "&lt;br&gt;&lt;br&gt;" even if it has
        /// no parking address. Exceptions are logged and an empty string is returned.
        /// </summary>
        public static string GetHotelParkingLocations(Guid? training_id, Mandator mandator, List<Guid> hotels)
        {
            string hotelParkingHtml = String.Empty;

            try
            {
                string hotelParking = "";
                int hotelCount = 0;
                if (training_id != null)
                {
                    foreach (DataRow nigthInfo in BOHotels.GetHotelsForTrainingEvent((Guid)training_id).Rows)
                    {
                        if (hotelCount > 0) hotelParking += "<br><br>";
                        hotelCount++;
                        if (!nigthInfo.IsNull("parkingAddress_id"))
                        {
                            hotelParking += FillPlaceholderParkingAddress(CommonHelper.GetGuid(nigthInfo["parkingAddress_id"]));
                        }
                    }
                }
                else
                {
                    foreach (Guid current in hotels)
                    {
                        if (hotelCount > 0) hotelParking += "<br><br>";
                        hotelCount++;

                        DataRow hotel = BOHotels.GetHotel(current);
                        if (!hotel.IsNull("parkingAddress_id"))
                        {
                            hotelParking += FillPlaceholderParkingAddress(CommonHelper.GetGuid(hotel["parkingAddress_id"]));
                        }
                    }
                }
                hotelParkingHtml = hotelParking;
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {HotelParking}", ex);
            }

            return hotelParkingHtml;
        }

        /// <summary>
        /// Null or Guid.Empty give an empty string; lookup errors are logged and also give an empty
        /// string.
        /// </summary>
        public static string GetTrainingParkingLocations(Guid? locationParkingAddress)
        {
            string parkingHtml = String.Empty;
            try
            {
                if (locationParkingAddress != null && locationParkingAddress !=Guid.Empty)
                {
                    parkingHtml = FillPlaceholderParkingAddress((Guid)locationParkingAddress);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {trainingLocationParking}", ex);
            }

            return parkingHtml;
        }

        /// <summary>
        /// Keeps only user_id, lastname, firstname and expectations, captions the latter three in
        /// the user's language, moves them to the front and converts the expectation text to HTML.
        /// Columns are walked backwards so RemoveAt does not shift columns not yet visited. The
        /// headline uses the training row, loaded when null.
        /// </summary>
        public static DataTable CreateExpectationsList(AppUser appUser, Guid trainingId, DataRow trainingRow, out string headline)
        {
            DataTable expectationsTable = BOTraining.GetTrainingUsersExpectations(trainingId);
            for (int i = expectationsTable.Columns.Count - 1; i >= 0; i--)
            {
                switch (expectationsTable.Columns[i].ColumnName)
                {
                    case "user_id":
                        break;
                    case "lastname":
                        expectationsTable.Columns[i].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingsUserList.Expectations.Caption.LastName");
                        break;
                    case "firstname":
                        expectationsTable.Columns[i].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingsUserList.Expectations.Caption.FirstName");
                        break;
                    case "expectations":
                        expectationsTable.Columns[i].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingsUserList.Expectations.Caption.Expectations");
                        break;
                    default:
                        expectationsTable.Columns.RemoveAt(i);
                        break;
                }
            }
            // Columns[name] returns null for a missing column, so these three must exist or
            // SetOrdinal throws; user_id ends up after them.
            expectationsTable.Columns["lastname"].SetOrdinal(0);
            expectationsTable.Columns["firstname"].SetOrdinal(1);
            expectationsTable.Columns["expectations"].SetOrdinal(2);

            foreach (DataRow row in expectationsTable.Rows)
            {
                string expectation = HtmlStringTools.TextToHtml(row["expectations"].ToString());
                row["expectations"] = expectation;
            }

            if (trainingRow == null)
                trainingRow = BOTraining.Select(appUser.MandantId, trainingId);
            headline = appUser.ResourceStringFormat("AdminTool.Inhalt.Trainings.AdminTrainingsUserList.Expectations.Title", trainingRow["titleForLearners"].ToString(), appUser.GetDateTimeString(trainingRow, "startDate"), appUser.GetDateTimeString(trainingRow, "endDate"));
            return expectationsTable;
        }

        /// <summary>
        /// Removes waiting and cancelled users, localizes status codes, adds dates and mandator
        /// columns, orders, captions and trims columns to the standard set minus mandator
        /// exclusions, then appends the mandator's numbered blank columns. The result maps a
        /// localized label to the participants table and, when the mandator shows trainers and the
        /// training has any, to a trainers table prepared the same way.
        /// </summary>
        public static Dictionary<string, DataTable> CreateOvernightList(AppUser appUser, Guid trainingId, DataRow trainingRow, DataTable dtUsers, out string headline, out string subHeadline)
        {
            if (trainingRow == null)
                trainingRow = BOTraining.Select(appUser.MandantId, trainingId);
            // The overnight headline uses the title column, not titleForLearners.
            headline = string.Format(appUser.ResourceString("AdminURLs.AdminTrainingEventEditNights.Title.Page"), trainingRow["title"].ToString(), appUser.GetDateTimeString(trainingRow, "startDate"), appUser.GetDateTimeString(trainingRow, "endDate"));
            subHeadline = appUser.ResourceString("AdminTool.AdminModuleEdit.Edit.Participants");

            string statusCode = null;
            // Rows are collected first and removed after the loop, because removing rows while
            // enumerating the collection throws.
            List<DataRow> listToRemove = new List<DataRow>();
            foreach (DataRow user in dtUsers.Rows)
            {
                statusCode = user["statusCode"].ToString();
                if (BOTraining.ParseBookingStatus(statusCode) == BOTraining.BookingStatus.S27_IS_WAITING || BOTraining.ParseBookingStatus(statusCode) == BOTraining.BookingStatus.S60_CANCELLED)
                {
                    listToRemove.Add(user);
                }
                else
                {
                    // For micro-trainings an expired status is shown as bookable.
                    if (Convert.ToInt32(trainingRow["isMicroTraining"]) == 1 && BOTraining.ParseBookingStatus(statusCode) == BOTraining.BookingStatus.S25_EXPIRED)
                    {
                        statusCode = BOTraining.BookingStatus.S20_BOOKABLE.ToString();
                        user["statusCode"] = statusCode;
                    }

                    // Each enum name found in the code is replaced by its localized text, e.g.
                    // S20_BOOKABLE by the text of AdminTool.Inhalt.Trainings.Status.S20_BOOKABLE.
                    foreach (var bStatus in Enum.GetNames(typeof(BOTraining.BookingStatus)))
                    {
                        statusCode = statusCode.Replace(bStatus, appUser.ResourceString("AdminTool.Inhalt.Trainings.Status." + bStatus));
                    }
                    user["statusCode"] = statusCode;
                }
            }

            foreach (DataRow rowToRemove in listToRemove)
            {
                dtUsers.Rows.Remove(rowToRemove);
            }

            // dates is added unconditionally, so the input table must not already contain it;
            // mandatorName is added only if missing.
            dtUsers.Columns.Add("dates", typeof(string));
            if (!dtUsers.Columns.Contains("mandatorName")) dtUsers.Columns.Add("mandatorName", typeof(string));

            foreach (DataRow userRow in dtUsers.Rows)
            {
                DateTime? startDate = CommonHelper.GetDate(userRow["nightStartDate"]);
                DateTime? endDate = CommonHelper.GetDate(userRow["nightEndDate"]);

                // nightRequired defaults to true; false shows the disabled text, no dates shows
                // the empty text, and otherwise the start and end parts are concatenated, either
                // of which may be missing.
                if (!CommonHelper.GetBool(userRow["nightRequired"], true))
                {
                    userRow["dates"] = appUser.ResourceString("AdminTool.AdminTrainingEventEditNights.OvernightDisabled");
                }
                else if (!startDate.HasValue && !endDate.HasValue)
                {
                    userRow["dates"] = appUser.ResourceString("AdminTool.AdminTrainingEventEditNights.OvernightEmpty");
                }
                else
                {
                    if (startDate.HasValue)
                    {
                        userRow["dates"] = String.Format("{0} {1} ", appUser.ResourceString("AdminTool.General.TimespanStart"), appUser.GetDateTimeString(startDate, false));
                    }
                    if (endDate.HasValue)
                        userRow["dates"] += String.Format("{0} {1}", appUser.ResourceString("AdminTool.General.TimespanEnd"), appUser.GetDateTimeString(endDate, false));
                }

                // A missing mandator id maps to Guid.Empty before the name lookup.
                userRow["mandatorName"] = BOMandator.MandantName(CommonHelper.GetGuid(userRow["mandator_id"], Guid.Empty));
            }

            // All ten standard columns must be present in dtUsers, or the null column lookup
            // throws.
            dtUsers.Columns["lastname"].SetOrdinal(0);
            dtUsers.Columns["firstname"].SetOrdinal(1);
            dtUsers.Columns["logon"].SetOrdinal(2);
            dtUsers.Columns["mandatorName"].SetOrdinal(3);
            dtUsers.Columns["companyAD"].SetOrdinal(4);
            dtUsers.Columns["division"].SetOrdinal(5);
            dtUsers.Columns["office"].SetOrdinal(6);
            dtUsers.Columns["statusCode"].SetOrdinal(7);
            dtUsers.Columns["dates"].SetOrdinal(8);
            dtUsers.Columns["hotelTitle"].SetOrdinal(9);

            dtUsers.Columns["lastname"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Lastname");
            dtUsers.Columns["firstname"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Firstname");
            dtUsers.Columns["logon"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Login");
            dtUsers.Columns["mandatorName"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Mandator");
            dtUsers.Columns["companyAD"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Company");
            dtUsers.Columns["division"].Caption = appUser.ResourceString("AdminTool.General.Caption.Division");
            dtUsers.Columns["office"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Office");
            dtUsers.Columns["statusCode"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Status");
            dtUsers.Columns["dates"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.HostNightDates");
            dtUsers.Columns["hotelTitle"].Caption = appUser.ResourceString("AdminTool.General.Lists.RecipientType.Hotel");

            List<string> standardOvernightFields = new List<string>() { "lastname", "firstname", "logon", "mandatorName", "companyAD", "division", "office", "statusCode", "dates", "hotelTitle" };

            // Walks backwards for the same index-shift reason as in CreateExpectationsList,
            // dropping non-standard columns and those the mandator lists for removal.
            for (int i = dtUsers.Columns.Count - 1; i >= 0; i--)
            {
                if (!standardOvernightFields.Contains(dtUsers.Columns[i].ColumnName) || appUser.Mandator.RemoveResultColumnsNightManagement.Contains(dtUsers.Columns[i].ColumnName))
                {
                    dtUsers.Columns.RemoveAt(i);
                }
            }

            //add Nights Management fields
            for (int i = 1; i <= appUser.Mandator.UseNonDataColumnsOvernight; i++)
            {
                // Adds UseNonDataColumnsOvernight empty columns named customColumn1, customColumn2
                // and so on, labelled from numbered resources; a value of 0 adds none.
                DataColumn nightsMangementColumn = dtUsers.Columns.Add(string.Format("customColumn{0}", i));
                nightsMangementColumn.Caption = appUser.ResourceString(string.Format("AdminTrainingEvent.OvernightList.CustomColumn.Label.{0}", i));
            }

            Dictionary<string, DataTable> participantDetailsTables = new Dictionary<string, DataTable>();
            // Keys are localized labels, so callers tell the participants and trainers tables
            // apart by their captions.
            participantDetailsTables.Add(appUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingsUserList.Participants.Label"), dtUsers);

            if (appUser.Mandator.TrainingsShowTrainersInOvernightList)
            {
                // Trainer dates use DateRangeFormatter instead of the start and end labels used
                // for participants.
                DataTable dTrainers = BOTrainers.SelectForTraining(trainingId);
                if (dTrainers.Rows.Count > 0)
                {
                    dTrainers.Columns.Add("dates", typeof(string));

                    foreach (DataRow trainerRow in dTrainers.Rows)
                    {
                        DateTime? startDate = CommonHelper.GetDate(trainerRow["startDate"]);
                        DateTime? endDate = CommonHelper.GetDate(trainerRow["endDate"]);

                        if (!CommonHelper.GetBool(trainerRow["required"], true))
                        {
                            trainerRow["dates"] = appUser.ResourceString("AdminTool.AdminTrainingEventEditNights.OvernightDisabled");
                        }
                        else if (!startDate.HasValue && !endDate.HasValue)
                        {
                            trainerRow["dates"] = appUser.ResourceString("AdminTool.AdminTrainingEventEditNights.OvernightEmpty");
                        }
                        else
                        {
                            trainerRow["dates"] = DateRangeFormatter.FormatDateRange(startDate, endDate, null);
                        }
                    }

                    dTrainers.Columns["lastname"].SetOrdinal(0);
                    dTrainers.Columns["firstname"].SetOrdinal(1);
                    dTrainers.Columns["dates"].SetOrdinal(2);

                    dTrainers.Columns["lastname"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Lastname");
                    dTrainers.Columns["firstname"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.Firstname");
                    dTrainers.Columns["dates"].Caption = appUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.Caption.HostNightDates");

                    for (int i = dTrainers.Columns.Count - 1; i >= 0; i--)
                    {
                        if (!standardOvernightFields.Contains(dTrainers.Columns[i].ColumnName) || appUser.Mandator.RemoveResultColumnsNightManagement.Contains(dTrainers.Columns[i].ColumnName))
                        {
                            dTrainers.Columns.RemoveAt(i);
                        }
                    }

                    //add Nights Management fields
                    for (int i = 1; i <= appUser.Mandator.UseNonDataColumnsOvernight; i++)
                    {
                        DataColumn nightsMangementColumn = dTrainers.Columns.Add(string.Format("customColumn{0}", i));
                        nightsMangementColumn.Caption = appUser.ResourceString(string.Format("AdminTrainingEvent.OvernightList.CustomColumn.Label.{0}", i));
                    }

                    participantDetailsTables.Add(appUser.ResourceString("AdminTool.General.Lists.Caption.Trainers"), dTrainers);
                }
            }

            return participantDetailsTables;
        }

        /// <summary>
        /// Renders the training's agenda as a landscape PDF for the given learner and returns the
        /// stored file id. It returns null if the training has no agenda entries, its title has no
        /// protocol type, the PDF object is unavailable or any step throws (logged); a Guid.Empty
        /// file id is also turned into null.
        /// </summary>
        private Guid? CreateAgendaAttachment(int userId, Guid trainingId, IPrintMapper mapper, string templateCodeName)
        {
            Guid? attachmentFileId = null;

            // Agenda
            var appUserLearner = AppUser.Get(userId);
            TrainingEventModel model;
            try
            {
                model = new TrainingEventModel();
                model.Id = trainingId;

                model.InitPageData(appUserLearner);

                if (model.HasAgendaEntries)
                {
                    var templateTitle = BOTraining.SelectTitle(CommonHelper.GetGuid(model.TrainingTitleID));
                    var protocolTypeId = CommonHelper.GetGuid(templateTitle["protocolType_id"], Guid.Empty);

                    if (protocolTypeId != Guid.Empty)
                    {
                        var templateModel = mapper.Map(model);

                        var content = BOPrintTemplates.RenderTemplate(appUserLearner, templateCodeName, templateModel);

                        var theDoc = new AbcPdf();
                        if (theDoc.Available)
                        {
                            theDoc.Landscape = true;
                            theDoc.WriteHTML(content);

                            // Joins the localized attachment name, the learner title (or the title
                            // when that is empty) and the date range; see AttachmentFileName.
                            var filename = AttachmentFileName(appUserLearner.ResourceString("AdminTool.Inhalt.Trainings.Filename." + templateCodeName), string.IsNullOrEmpty(model.TitleForLearners) ? model.Title : model.TitleForLearners, model.StartDate, model.EndDate);
                            attachmentFileId = theDoc.GetFileId(appUserLearner, filename);
                        }
                        else
                        {
                            log.Warn("AbcPdf not available to generate training Agenda attachment.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error to generate training Agenda attachment.", ex);
            }

            return attachmentFileId == Guid.Empty ? null : attachmentFileId;
        }

        /// <summary>
        /// Joins name, title and formatted date range with underscores, cleans the result for use
        /// as a file name and appends .pdf.
        /// </summary>
        public static string AttachmentFileName(string attachmentName, string eventTitle, DateTime? startDate, DateTime? endDate)
        {
            return CommonHelper.CleanFilenameString(String.Format("{0}_{1}_{2}", attachmentName, eventTitle, DateRangeFormatter.FormatDateRange(startDate, endDate)))
                   + ".pdf";
        }

        /// <summary>
        /// Joins the user's OUs with the parent map and reads the free seats of each OU's parent;
        /// OUs whose parent has no positive count drop out. Returns the user OU whose parent has
        /// most free seats, or null when none qualify: user OUs X and Y with parents holding 2 and
        /// 5 seats give Y.
        /// </summary>
        private static Guid? GetOuWithMostSeatsAvailable(List<Guid> userOus, Dictionary<Guid, int> freeSeatsPerOu, Dictionary<Guid, Guid> parentOuWithSeatsPerOu)
        {
            var allAvailableOrgUnits = from ou in freeSeatsPerOu
                                       join parentOu in parentOuWithSeatsPerOu on ou.Key equals parentOu.Key
                                       join parentOuWithSeat in freeSeatsPerOu on parentOu.Value equals parentOuWithSeat.Key
                                       join userOu in userOus on ou.Key equals userOu
                                       where parentOuWithSeat.Value > 0
                                       select new { OuId = ou.Key, FreeSeatCount = parentOuWithSeat.Value };

            if (allAvailableOrgUnits.Count() == 0)
            {
                return null;
            }

            Guid? ouId = allAvailableOrgUnits.OrderByDescending(x => x.FreeSeatCount).FirstOrDefault().OuId;
            return ouId;
        }

        /// <summary>
        /// Checks whether the users in dtUsersToBook fit the training. Free seats are seat count
        /// minus booked users plus released seats not used by overbooking; waitlist places count
        /// only with useWaitList. Not enough room is reported as a successful Result carrying limit
        /// info plus a localized message.
        /// </summary>
        public static Result<List<BOUserItemBookings.ParticipantsLimitInfo>> CheckAvailableSeats(Guid mandator_id, Guid training_id, DataTable dtUsersToBook, bool useWaitList)
        {
            DataRow trainingData = BOTraining.Select(mandator_id, training_id);
            Mandator currentMandator = BOMandator.GetMandator(mandator_id);
            int releasedSeatCount = CommonHelper.GetInt(trainingData["releasedSeatCount"], 0);
            int overBookedUserCount = CommonHelper.GetInt(trainingData["overBookedUserCount"], 0);
            // Example: seatCount 20, bookedUserCount 18, releasedSeatCount 3 and
            // overBookedUserCount 1 give freeReleasedSeatCount 2 and freeSeatCount 4; with
            // useWaitList, maxWaitList 5 and waitingCount 2 add 3 waitlist places, so 7 users fit.
            int freeReleasedSeatCount = releasedSeatCount - overBookedUserCount;
            int maxWaitListCount = CommonHelper.GetInt(trainingData["maxWaitList"], 0);

            int freeWaitListCount = useWaitList ? maxWaitListCount - CommonHelper.GetInt(trainingData["waitingCount"], 0) : 0;
            int freeSeatCount = CommonHelper.GetInt(trainingData["seatCount"], 0) - CommonHelper.GetInt(trainingData["bookedUserCount"], 0) + freeReleasedSeatCount;
            // A positive globalSeatCount switches to the cross-mandator count, still plus the free
            // released seats.
            if (CommonHelper.GetInt(trainingData["globalSeatCount"], 0) > 0)
            {
                freeSeatCount = CommonHelper.GetInt(trainingData["globalSeatCount"], 0) - CommonHelper.GetInt(trainingData["bookedAllMandatorsUserCount"], 0) + freeReleasedSeatCount;
            }

            // Because && binds tighter than ||, this runs for any multi-assignment training, and
            // for multi-mandator mandators only when freeSeatCount is zero or less.
            if (CommonHelper.GetBool(trainingData["multiAssignment"], false) || currentMandator.TrainingsMultiMandator && freeSeatCount <= 0)
            {

                // Per-OU allocation applies only without a global seat count; with one, control
                // falls through to the plain count check at the end.
                if (CommonHelper.GetInt(trainingData["globalSeatCount"], 0) == 0)
                {
                    Dictionary<int, List<Guid>> usersOUs = new Dictionary<int, List<Guid>>();
                    // Collects each user's assigned OUs keyed by user_id; a repeated user id makes
                    // Add throw.
                    foreach (DataRow dr in dtUsersToBook.Rows)
                    {
                        int userId = CommonHelper.GetInt(dr["user_id"], 0);
                        List<Guid> userOUs = BOUsersOrganisations.GetUserAssignedOrgUnits(userId);
                        usersOUs.Add(userId, userOUs);
                    }

                    var freeSeatsPerOu = new Dictionary<Guid, int>();
                    var parentOuWithSeatsPerOu = new Dictionary<Guid, Guid>();

                    DataTable freeSeatsTable = BOTraining.GetTrainingFreeSeatsPerOrgUnits(training_id, currentMandator.TrainingsMultiMandator);
                    // The row with an empty OU id and a positive seat count holds mandator-wide
                    // seats; a null OU id maps to a fresh Guid and cannot match. SingleOrDefault
                    // throws if several such rows exist. When present, its seat count replaces
                    // each row's own count below.
                    DataRow freeGlobalSeats =freeSeatsTable.AsEnumerable().SingleOrDefault(row => CommonHelper.GetGuid(row["organisationUnit_id"], Guid.NewGuid()) == Guid.Empty && CommonHelper.GetInt(row["seatCount"], 0) > 0);
                    int freeGlobalSeatCount = freeGlobalSeats != null ? CommonHelper.GetInt(freeGlobalSeats["seatCount"], 0) : 0;
                    foreach (DataRow dr in freeSeatsTable.Rows)
                    {
                        Guid currentParentOu = CommonHelper.GetGuid(dr["parentOuWithSeats_id"]);
                        // A negative value means the OU is overbooked. The shortfall is covered by
                        // the parent's free seats if the parent appeared earlier in the table and
                        // has enough; otherwise the parent's seats are used up and the rest comes
                        // from released seats. Example: 2 seats and 5 bookings give -3; a parent
                        // with 4 free drops to 1 and the OU to 0.
                        int currentFreeSeatCount = ((freeGlobalSeats != null ? freeGlobalSeatCount : CommonHelper.GetInt(dr["seatCount"], 0)) - CommonHelper.GetInt(dr["bookedUserCount"], 0));
                        if (currentFreeSeatCount < 0)
                        {
                            if (freeSeatsPerOu.ContainsKey(currentParentOu) && freeSeatsPerOu[currentParentOu] >= (-1 * currentFreeSeatCount))
                            {
                                freeSeatsPerOu[currentParentOu] += currentFreeSeatCount;
                                currentFreeSeatCount = 0;
                            }
                            else
                            {
                                if (freeSeatsPerOu.ContainsKey(currentParentOu)) //remove seats assigned to a subou
                                {
                                    currentFreeSeatCount += freeSeatsPerOu[currentParentOu];
                                    freeSeatsPerOu[currentParentOu] = 0;
                                }

                                //take the global free seats and reduce the current overprovision...
                                if (releasedSeatCount >= (-1 * currentFreeSeatCount))
                                {
                                    releasedSeatCount = releasedSeatCount + currentFreeSeatCount;
                                    currentFreeSeatCount = 0;
                                }
                                else //..but only if there are enough ones available.
                                {
                                    // Not enough released seats: the message reports the remaining
                                    // shortfall and the OU title, e.g. releasedSeatCount 1 against
                                    // -3 reports 2.
                                    List<BOUserItemBookings.ParticipantsLimitInfo> limitInfo = new List<BOUserItemBookings.ParticipantsLimitInfo>();
                                    limitInfo.Add(new BOUserItemBookings.ParticipantsLimitInfo()
                                    {
                                        ItemId = training_id,
                                        ItemTitle = trainingData["titleForLearners"].ToString(),
                                        RequestsCount = dtUsersToBook.Rows.Count,
                                        PlacesLeft = freeSeatCount + freeWaitListCount,
                                        PlacesLeftOnWaitlist = freeWaitListCount,
                                        WaitlistPossible = maxWaitListCount > 0
                                    });
                                    return Result.Ok(limitInfo, currentMandator.ResourceStringFormat("AdminTool.Inhalt.Trainings.UserList.BOOK_TooManyParticipantsForOU", Math.Abs(releasedSeatCount + currentFreeSeatCount).ToString(), dr["orgUnitTitle"].ToString()));
                                }
                            }
                        }
                        // Every OU row is recorded with its possibly zeroed free count and its
                        // parent, in table order; Add throws if the table repeats an OU.
                        freeSeatsPerOu.Add(CommonHelper.GetGuid(dr["organisationUnit_id"]), currentFreeSeatCount);
                        parentOuWithSeatsPerOu.Add(CommonHelper.GetGuid(dr["organisationUnit_id"]), currentParentOu);
                    }

                    // With a waitlist the per-booking approval check takes over and receives the
                    // remaining released seat count.
                    if(useWaitList == true)
                    {
                        return CheckAvailableSeatsForApproval(
                            training_id, currentMandator, freeSeatsPerOu, parentOuWithSeatsPerOu,
                            dtUsersToBook, releasedSeatCount, freeWaitListCount, maxWaitListCount,
                            trainingData["titleForLearners"].ToString(), CommonHelper.GetBool(trainingData["seatsReservedOnMandator"], false));
                    }
                    
                    // Each user takes a seat from the chosen OU if that OU itself still has one,
                    // otherwise a released seat; when neither remains, the check stops with a
                    // too-many-participants message without OU details.
                    foreach (var orgUnitOfLearner in usersOUs.Keys.ToList())
                    {
                        Guid? ouToDecreaseSeats = GetOuWithMostSeatsAvailable(usersOUs[orgUnitOfLearner], freeSeatsPerOu, parentOuWithSeatsPerOu);
                        if (ouToDecreaseSeats != null && freeSeatsPerOu[ouToDecreaseSeats.Value] > 0)
                        {
                            freeSeatsPerOu[ouToDecreaseSeats.Value] -= 1;
                        }
                        else if (releasedSeatCount > 0) //there are still free global seats, decrease them instead
                        {
                            releasedSeatCount--;
                        }
                        else
                        {
                            List<BOUserItemBookings.ParticipantsLimitInfo> limitInfo = new List<BOUserItemBookings.ParticipantsLimitInfo>();
                            limitInfo.Add(
                            new BOUserItemBookings.ParticipantsLimitInfo()
                            {
                                ItemId = training_id,
                                ItemTitle = trainingData["titleForLearners"].ToString(),
                                RequestsCount = dtUsersToBook.Rows.Count,
                                PlacesLeft = freeSeatCount + freeWaitListCount,
                                PlacesLeftOnWaitlist = freeWaitListCount,
                                WaitlistPossible = maxWaitListCount > 0
                            });
                            return Result.Ok(limitInfo, currentMandator.ResourceStringFormat("AdminTool.Inhalt.Trainings.UserList.BOOK_TooManyParticipantsForOU", "", ""));
                        }
                    }

                    return Result.Ok(new List<BOUserItemBookings.ParticipantsLimitInfo>()
                    {
                        new BOUserItemBookings.ParticipantsLimitInfo()
                        {
                            ItemId = training_id,
                            ItemTitle = trainingData["titleForLearners"].ToString(),
                            RequestsCount = dtUsersToBook.Rows.Count,
                            PlacesLeft = freeSeatCount + freeWaitListCount,
                            PlacesLeftOnWaitlist = freeWaitListCount,
                            WaitlistPossible = maxWaitListCount > 0
                        }
                    });
                }
            }

            // Plain count check: 8 requested against 4 seats and 3 waitlist places exceeds 7, and
            // the message states 8 - 4 = 4.
            if (dtUsersToBook.Rows.Count > (freeSeatCount + freeWaitListCount))
            {
                // the number of free seats is now exceeded!
                List<BOUserItemBookings.ParticipantsLimitInfo> limitInfo = new List<BOUserItemBookings.ParticipantsLimitInfo>();
                limitInfo.Add(
                new BOUserItemBookings.ParticipantsLimitInfo()
                {
                    ItemId = training_id,
                    ItemTitle = trainingData["titleForLearners"].ToString(),
                    RequestsCount = dtUsersToBook.Rows.Count,
                    PlacesLeft = freeSeatCount + freeWaitListCount,
                    PlacesLeftOnWaitlist = freeWaitListCount,
                    WaitlistPossible = maxWaitListCount > 0
                });

                // inform about available seats
                return Result.Ok(limitInfo, currentMandator.ResourceStringFormat("AdminTool.Inhalt.Trainings.UserList.BOOK_TooManyParticipants", (dtUsersToBook.Rows.Count - freeSeatCount).ToString()));
            }
            // Same figures as the over-limit case, returned without a message because the request
            // fits.
            return Result.Ok(new List<BOUserItemBookings.ParticipantsLimitInfo>()
            {
                new BOUserItemBookings.ParticipantsLimitInfo()
                {
                    ItemId = training_id,
                    ItemTitle = trainingData["titleForLearners"].ToString(),
                    RequestsCount = dtUsersToBook.Rows.Count,
                    PlacesLeft = freeSeatCount + freeWaitListCount,
                    PlacesLeftOnWaitlist = freeWaitListCount,
                    WaitlistPossible = maxWaitListCount > 0
                }
            });
        }

        /// <summary>
        /// Walks the bookings one at a time and consumes places in order: the booking's own OU (or
        /// its mandator when seats are reserved on the mandator), then the parent OU, then released
        /// seats, then the waitlist. Waitlisted bookings are returned as limit entries. It stops
        /// with a message naming the OU or mandator when a booking's OU is unknown or no place is
        /// left.
        /// </summary>
        private static Result<List<BOUserItemBookings.ParticipantsLimitInfo>> CheckAvailableSeatsForApproval(Guid trainingId, Mandator mandator, Dictionary<Guid, int> freeSeatsPerOu, Dictionary<Guid, Guid> parentOuWithSeatsPerOu, DataTable dtUsersToBook, int freeReleasedSeatCount,int freeWaitListCount, int maxWaitListCount, string trainingEventTitle, bool seatsReservedOnMandator)
        {
            //try to find a free space on a user assigned OU, but take only one reservation action!
            var currentlyReservedString = string.Empty;
            var remainingReservationsInfo = new List<BOUserItemBookings.ParticipantsLimitInfo>();

            foreach (DataRow currentUserSeminarBooking in dtUsersToBook.Rows)
            {
                //release a seat from requester OU if
                // - Organisation.SeatsReservedOnMandator = false, seat counting should done per organisational unit (default)
                // - Organisation.SeatsReservedOnMandator = true, seat preseves will be done on a company level
                Guid currentOu;
                if (seatsReservedOnMandator)
                {
                    currentOu = CommonHelper.GetGuid(currentUserSeminarBooking["mandator_id"]);
                }
                else
                {
                    currentOu = CommonHelper.GetGuid(currentUserSeminarBooking["bookingOrganisationUnit_id"]);
                }

                //not free space remaining
                if (freeSeatsPerOu.ContainsKey(currentOu) == false || freeSeatsPerOu[currentOu] + freeReleasedSeatCount + freeWaitListCount < 1
                    && freeSeatsPerOu.ContainsKey(parentOuWithSeatsPerOu[currentOu])
                    && freeSeatsPerOu[parentOuWithSeatsPerOu[currentOu]] + freeReleasedSeatCount + freeWaitListCount < 1)
                {
                    DataRow ou = BOOrganisationUnits.GetOrganisationUnit(mandator.Id, currentOu);
                    List<BOUserItemBookings.ParticipantsLimitInfo> limitInfo = new List<BOUserItemBookings.ParticipantsLimitInfo>();
                    limitInfo.Add(
                    new BOUserItemBookings.ParticipantsLimitInfo()
                    {
                        ItemId = trainingId,
                        ItemTitle = trainingEventTitle,
                        RequestsCount = dtUsersToBook.Rows.Count,
                        PlacesLeft = freeReleasedSeatCount + freeWaitListCount,
                        PlacesLeftOnWaitlist = freeWaitListCount,
                        WaitlistPossible = maxWaitListCount > 0
                    });
                    return Result.Ok(limitInfo, mandator.ResourceStringFormat("AdminTool.Inhalt.Trainings.UserList.BOOK_TooManyParticipantsForOU", "", (ou != null ? ou["title"].ToString() : mandator.Name)));
                }

                // use free space from the requester ou
                if (freeSeatsPerOu[currentOu] < 1)
                {
                    if (freeSeatsPerOu.ContainsKey(parentOuWithSeatsPerOu[currentOu]))
                    {
                        if (freeSeatsPerOu[parentOuWithSeatsPerOu[currentOu]] < 1)
                        {
                            // Released seats are used before the waitlist; a waitlisted booking is
                            // recorded with the OU's remaining places and the reduced waitlist
                            // count.
                            if (freeReleasedSeatCount > 0)
                            {
                                freeReleasedSeatCount -= 1;
                                continue;
                            }
                            freeWaitListCount -= 1;
                            remainingReservationsInfo.Add(new BOUserItemBookings.ParticipantsLimitInfo()
                            {
                                ItemId = trainingId,
                                ItemTitle = trainingEventTitle,
                                PlacesLeft = freeSeatsPerOu[currentOu],
                                PlacesLeftOnWaitlist = freeWaitListCount,
                                WaitlistPossible = maxWaitListCount > 0
                            });
                            currentlyReservedString += string.Format("{0} {1} {2} {3}" + Environment.NewLine, trainingEventTitle, currentUserSeminarBooking["lastname"], currentUserSeminarBooking["firstname"], currentUserSeminarBooking["logon"]);
                            continue;
                        }
                        freeSeatsPerOu[parentOuWithSeatsPerOu[currentOu]] -= 1;
                    }
                }
                else //free space from the requester ou
                {
                    // Normal case: the booking's own OU still has a place.
                    freeSeatsPerOu[currentOu] -= 1;
                }
            }

            return Result.Ok(remainingReservationsInfo);
        }

        /// <summary>
        /// Passes the user ids, an empty list when null, and the title id to the reservation
        /// procedure; returns true only when Execute returns 0, and the using block disposes the
        /// connection.
        /// </summary>
        public static bool TrainingTitleReservation(List<int> userIds, Guid trainingTitleId)
        {
            string storedProcedure = "sp_SetTrainingTitleUserReservationStatus";

            List<SqlParameter> attributes = new List<SqlParameter>
            {
                DbUtil.Param("@userIds", userIds ?? new List<int>()),
                new SqlParameter("@trainingTitleId", System.Data.SqlDbType.UniqueIdentifier){Value = trainingTitleId}
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                if (dbAccess.Execute(storedProcedure, attributes) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same contract as TrainingTitleReservation, for the removal procedure.
        /// </summary>
        public static bool TrainingTitleCancelReservation(List<int> userIds, Guid trainingTitleId)
        {
            string storedProcedure = "sp_RemoveTrainingTitleUserReservationStatus";

            List<SqlParameter> attributes = new List<SqlParameter>
            {
                DbUtil.Param("@userIds", userIds ?? new List<int>()),
                new SqlParameter("@trainingTitleId", System.Data.SqlDbType.UniqueIdentifier){Value = trainingTitleId}
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                if (dbAccess.Execute(storedProcedure, attributes) != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the ids as a table-valued parameter of type dbo.typeGuidList with one column named
        /// value and maps the returned rows to ExpiredPeriodInfo. SQL errors are logged and
        /// returned as a failed Result; other exceptions propagate.
        /// </summary>
        public static Result<List<BOUserItemBookings.ExpiredPeriodInfo>> CheckExpirationPeriods(List<Guid> ids)
        {
            string storedProcedure = "sp_CheckTrainingsExpirationPeriods";

            using (var conn = Database.CreateConnection())
            {
                conn.Open();
                try
                {
                    var result = conn.Query<BOUserItemBookings.ExpiredPeriodInfo>(
                        storedProcedure,
                        new { idList = DbUtil.ConvertToDataTable(ids, "value").AsTableValuedParameter("dbo.typeGuidList") },
                        commandTimeout: Database.CommandTimeout,
                        commandType: CommandType.StoredProcedure).ToList();

                    return Result.Ok(result);
                }
                catch (SqlException ex)
                {
                    var errorMessage = $"SQL Exception occurred when executing '{storedProcedure}'";
                    log.Error(errorMessage, ex);
                    return Result.Fail<List<BOUserItemBookings.ExpiredPeriodInfo>>(errorMessage);
                }
            }
        }
    }
}
