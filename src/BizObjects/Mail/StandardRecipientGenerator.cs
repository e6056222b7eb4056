/*
 * Collects e-mail recipients for one mail template and turns them into addressed mails.
 * AssignRecipients runs each recipient source the template enables, such as the current and
 * affected user, target groups, roles, organisation units, trainings, documents, hotels, group
 * mailboxes and caller-supplied custom recipients. It files every address it finds into a per-type
 * store keyed case-insensitively by address, so the first source to add an address keeps it.
 * GenerateAddressedMails then builds either one mail per To recipient, for code keys in the
 * individual-sending list, or one shared mail. Template flags and CustomRecipients must be set
 * before GenerateAddressedMails reads them.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using WELRODOR.Utils.Extensions;
using Veldabex.BizObjects;
using Veldabex.BizObjects.DataAccess;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Marked ComVisible so the class can be exposed to COM clients. Its public surface is the
    /// constructor, the two SetAffectedUserAsSoleMailRecipient overloads, CustomRecipients,
    /// GenerateAddressedMails, AddToMailAddressCollection and GetNotificationUserList.
    /// </summary>
    [ComVisible(true)]
    public class StandardRecipientGenerator
    {
        /// <summary>
        /// Shared logger for warnings about rejected addresses and errors from failed recipient
        /// lookups.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(StandardRecipientGenerator));

        /// <summary>
        /// Recipients supplied by the caller, grouped first by a resource key that becomes the
        /// localized reason and then by recipient type. AssignRecipients copies them into the store
        /// last, so they must be added before GenerateAddressedMails. They are ignored wherever an
        /// earlier source already holds the same address under the same type.
        /// </summary>
        public CustomMailRecipients CustomRecipients { get { return _customRecipients; } }
        private CustomMailRecipients _customRecipients = new CustomMailRecipients();

        /// <summary>
        /// The template is both read and changed. Its Receive flags decide which sources run and
        /// which type each result lands under, and SetAffectedUserAsSoleMailRecipient overwrites
        /// those flags on this same object.
        /// </summary>
        readonly MailTemplate _template;
        /// <summary>
        /// Turns resource keys into localized text. Every reason label comes from here, and the
        /// constructor calls it at once, so a null delegate throws during construction.
        /// </summary>
        readonly Func<string, string> _resourceLookup;

        /// <summary>
        /// Fallback mandator for data lookups; it also supplies the higher-OU-manager setting and
        /// the mandator name in log messages.
        /// </summary>
        private Mandator _sendingMandator;
        /// <summary>
        /// Sender placed on every AddressedMail this class builds.
        /// </summary>
        private readonly MailAddress _fromAddress;
        /// <summary>
        /// Matched case-insensitively against IndividuallySentMailTemplates to choose between one
        /// mail per To recipient and one shared mail.
        /// </summary>
        private readonly string _baseTemplateCodekey;

        // Values for template evaluation
        private int? _currentUser_id;
        /// <summary>
        /// When set, this id chooses the mandator for lookups and enables the organisation-role,
        /// organisation-unit and group-mailbox sources. It also takes precedence over
        /// _affectedUserDetails for the affected-user recipient.
        /// </summary>
        private int? _affectedUserId;
        /// <summary>
        /// Read as a training, document, self-registration link, training location or training
        /// event id, depending on the source that uses it.
        /// </summary>
        private Guid? _itemId;
        private readonly Guid? _contextId;
        /// <summary>
        /// Affected-user data used when no id is known. It is also required for the hotel source
        /// and for the fallback To recipient in Send.
        /// </summary>
        private UserBasicDetails _affectedUserDetails;

        /// <summary>
        /// Working collections that become To, CC and Bcc of the built mails. SendIndividual, and
        /// Send in its assignment branch, clear them and refill them from the store; the hotel
        /// source adds to them directly.
        /// </summary>
        private MailAddressCollection To = new MailAddressCollection();
        private MailAddressCollection CC = new MailAddressCollection();
        private MailAddressCollection Bcc = new MailAddressCollection();
        private Dictionary<MailRecipientType, Dictionary<string, RecipientEntry>> _recipientStore = new Dictionary<MailRecipientType, Dictionary<string, RecipientEntry>> { { MailRecipientType.To, new Dictionary<string, RecipientEntry>(StringComparer.InvariantCultureIgnoreCase) }, { MailRecipientType.CC, new Dictionary<string, RecipientEntry>(StringComparer.InvariantCultureIgnoreCase) }, { MailRecipientType.BCC, new Dictionary<string, RecipientEntry>(StringComparer.InvariantCultureIgnoreCase) } };
        private readonly string _unknownResource;

        /// <summary>
        /// Base template code keys whose mails go out one per To recipient instead of as one shared
        /// mail; GenerateAddressedMails compares against them ignoring case.
        /// </summary>
        private List<string> IndividuallySentMailTemplates = new List<string>() {
            { "AdminTool.Inhalt.Trainings.UserList.BOOK.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.CANCEL.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.TRAINING_CANCEL.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.RESET.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.INVITE_ACK" },
            { "AdminTool.Inhalt.Trainings.UserList.INVITE.AdminNotification" },
            { "AdminTool.Inhalt.Trainings.UserList.INVITE.TrainerNotification" },
            { "AdminTool.Inhalt.Trainings.UserList.UPDATE.Trainer" },
            { "AdminTool.Inhalt.Trainings.UserList.WAS_PRESENT.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.PARTICIPATED.Admin" },
            { "AdminTool.Inhalt.Trainings.UserList.WAIT.Add.Admin" },
            { "AdminTool.Rating.Notification.Admin" },
            { "Jobs.ProcessTrainingNotifications.AutoReleaseWarning" },
            { "Jobs.ProcessTrainingNotifications.PlainParticipantsList" },
            { "Jobs.ProcessTrainingNotifications.FeedbackCompleted" },
            { "Jobs.ProcessTrainingNotifications.FeedbackCompletedPerMandator" },
            { "Jobs.ProcessTrainingNotifications.RemainingSeatsOpen" },
            { "Jobs.ProcessTrainingNotifications.SeatsHost" },
            { "Jobs.ProcessTrainingNotifications.TestStatusParticipants" },
            { "Jobs.ProcessTrainingNotifications.TestStatusParticipantsForTrainer" },
            { "Learner.EduCatalog.Main.Admin.Command.BOOK" },
            { "Learner.EduCatalog.Main.User.Command.REQUEST.AdminNotification" },
            { "Learner.EduCatalog.Main.User.Command.REQUEST.AdminNotification.NoSeminars" },
            { "Learner.Trainings.Main.Command.BOOK" },
            { "Learner.Trainings.Main.Command.CANCEL" },
            { "Learner.Trainings.Main.Command.WAIT" },
            { "Selfregistration.AdminNotification" },
            { "Learner.Trainings.Main.User.Command.RESERVATION.AdminNotification" },
            { "AdminTool.Inhalt.Trainings.TrainingTitle.CREATE" },
            { "Learner.Curriculum.Admin.Notify.BOOK" },
            { "Leaner.Curriculum.Admin.Notify.CANCEL" },
            { "LearnerDesktop.Document.ReadConfirmation" },
        };

        /// <summary>
        /// Only stores its arguments and resolves one resource text; no recipient lookup happens
        /// until GenerateAddressedMails. Optional arguments may stay null, and each null disables
        /// the sources that need that value.
        /// </summary>
        public StandardRecipientGenerator(MailTemplate template, string baseTemplateCodekey, Func<string, string> resourceLookup,
            Mandator sendingMandator, MailAddress fromAddress,
            int? affectedUserId = null, Guid? itemId = null, UserBasicDetails affectedUserDetails = null,
            int? currentUserId = null, Guid? contextId = null)
        {
            _template = template;
            _baseTemplateCodekey = baseTemplateCodekey;
            _resourceLookup = resourceLookup;
            _sendingMandator = sendingMandator;
            _fromAddress = fromAddress;
            _affectedUserId = affectedUserId;
            _itemId = itemId;
            _affectedUserDetails = affectedUserDetails;
            _currentUser_id = currentUserId;
            _contextId = contextId;
            // Resolved once here, which is why the lookup delegate must already work at
            // construction time.
            _unknownResource = resourceLookup("AdminTool.General.Unknown");
        }

        /// <summary>
        /// Narrows the template to the affected user alone: it sets the affected-user id, routes
        /// that user to To and switches each other source listed here to None. The group mailbox
        /// flag is not among them and keeps its value, and custom recipients are still added.
        /// Because the flags live on the template object itself, call this before
        /// GenerateAddressedMails.
        /// </summary>
        public void SetAffectedUserAsSoleMailRecipient(int userId)
        {
            _affectedUserId = userId;
            _template.AffectedUserReceive = MailRecipientType.To;

            _template.CurrentUserReceive = MailRecipientType.None;
            _template.SpecificUsersReceive = MailRecipientType.None;
            _template.NotificationMailAddressesReceive = MailRecipientType.None;
            _template.RoleReceive = MailRecipientType.None;
            _template.OrganisationRolesReceive = MailRecipientType.None;
            _template.TargetGroupManagersReceive = MailRecipientType.None;
            _template.UsersByItemReceive = MailRecipientType.None;
            _template.UsersBySelfRegistrationLinkReceive = MailRecipientType.None;
            _template.TrainingNotificationAddressesReceive = MailRecipientType.None;
            _template.DocumentNotificationAddressesReceive = MailRecipientType.None;
            _template.TrainersReceive = MailRecipientType.None;
            _template.TrainerBossesReceive = MailRecipientType.None;
            _template.TrainingOrganizerReceive = MailRecipientType.None;
            _template.TrainingLocation = MailRecipientType.None;
            _template.HotelReceive = MailRecipientType.None;
            _template.OrganisationUnitManagersReceive = MailRecipientType.None;
            _template.OrganisationUnitDelegatesReceive = MailRecipientType.None;
        }

        /// <summary>
        /// Applies the same narrowing as the id overload but supplies the affected user as details.
        /// AssignRecipients uses these details through AddAffectedUser only when no affected id is
        /// set, because an id still takes precedence.
        /// </summary>
        public void SetAffectedUserAsSoleMailRecipient(UserBasicDetails affectedUserDetails)
        {
            _affectedUserDetails = affectedUserDetails;
            _template.AffectedUserReceive = MailRecipientType.To;

            _template.CurrentUserReceive = MailRecipientType.None;
            _template.SpecificUsersReceive = MailRecipientType.None;
            _template.NotificationMailAddressesReceive = MailRecipientType.None;
            _template.RoleReceive = MailRecipientType.None;
            _template.OrganisationRolesReceive = MailRecipientType.None;
            _template.TargetGroupManagersReceive = MailRecipientType.None;
            _template.UsersByItemReceive = MailRecipientType.None;
            _template.UsersBySelfRegistrationLinkReceive = MailRecipientType.None;
            _template.TrainingNotificationAddressesReceive = MailRecipientType.None;
            _template.DocumentNotificationAddressesReceive = MailRecipientType.None;
            _template.TrainersReceive = MailRecipientType.None;
            _template.TrainerBossesReceive = MailRecipientType.None;
            _template.TrainingOrganizerReceive = MailRecipientType.None;
            _template.TrainingLocation = MailRecipientType.None;
            _template.HotelReceive = MailRecipientType.None;
            _template.OrganisationUnitManagersReceive = MailRecipientType.None;
            _template.OrganisationUnitDelegatesReceive = MailRecipientType.None;
        }

        /// <summary>
        /// Fills the recipient store, then picks the sending mode from the base code key. For
        /// example, a key of 'learner.trainings.main.command.book' matches
        /// 'Learner.Trainings.Main.Command.BOOK' despite the case difference and goes through
        /// SendIndividual. Any key not in the list yields the single mail from Send.
        /// </summary>
        public List<AddressedMail> GenerateAddressedMails()
        {
            AssignRecipients();

            if (IndividuallySentMailTemplates.Contains(_baseTemplateCodekey, StringComparer.InvariantCultureIgnoreCase))
            {
                return SendIndividual();
            }
            else
            {
                return Send();
            }
        }

        public bool AddToMailAddressCollection(MailAddressCollection addresses, string address)
        {
            if (TryParseValidEmail(address) == null)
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
                foreach (string part in address.Split(';'))
                {
                    var trimmed = TryParseValidEmail(part);
                    if (trimmed != null)
                    {
                        AddMailAddress(addresses, trimmed);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one mail per To entry, visiting the entries sorted by reason text so mails from
        /// the same source come out together. Each mail gets its single To address plus the shared
        /// CC and Bcc lists. A failure on one entry is logged and skipped, so the remaining
        /// recipients still get their mail.
        /// </summary>
        private List<AddressedMail> SendIndividual()
        {
            var systemAddressedMails = new List<AddressedMail>();
            var sortedDictValues = _recipientStore[MailRecipientType.To].Values.OrderBy(e => e.Reason);
            foreach (RecipientEntry toEntry in sortedDictValues)
            {
                try
                {
                    // To is reset for each entry so it holds only the current recipient; an
                    // address the collection rejects skips this entry entirely.
                    To.Clear();
                    if (!AddMailAddress(To, toEntry.Recipient.Email, "TO"))
                    {
                        continue;
                    }

                    // CC and Bcc are rebuilt for every entry from the same store contents, so each
                    // mail carries identical copy lists.
                    CC.Clear();
                    Bcc.Clear();

                    if (_recipientStore[MailRecipientType.CC].Any())
                    {
                        // Except drops addresses that are already direct recipients, and Bcc also
                        // drops those in CC. Example: To store {a, b}, CC store {b, c} and BCC
                        // store {c, d} give CC {c} and Bcc {d}.
                        CC.AddRange(_recipientStore[MailRecipientType.CC].Keys.Except(_recipientStore[MailRecipientType.To].Keys).Select(a => new MailAddress(a)));
                    }
                    if (_recipientStore[MailRecipientType.BCC].Any())
                    {
                        Bcc.AddRange(_recipientStore[MailRecipientType.BCC].Keys.Except(_recipientStore[MailRecipientType.To].Keys).Except(_recipientStore[MailRecipientType.CC].Keys).Select(a => new MailAddress(a)));
                    }

                    foreach (MailAddress toMailAddress in To)
                    {
                        AddressedMail am = new AddressedMail();
                        am.From = _fromAddress;
                        am.To.Add(toMailAddress);

                        am.CC.AddRange(CC.Cast<MailAddress>());
                        am.Bcc.AddRange(Bcc.Cast<MailAddress>());

                        if (_recipientStore[MailRecipientType.To].ContainsKey(toMailAddress.Address))
                        {
                            am.RecipientDetails[toMailAddress.Address] = _recipientStore[MailRecipientType.To][toMailAddress.Address].Recipient;
                        }

                        // The mail added here comes from GetAddressedMailFromProperties with this
                        // address as the sole To, so it copies the current CC and Bcc and the To
                        // store's recipient details.
                        systemAddressedMails.Add(GetAddressedMailFromProperties(toMailAddress));
                    }
                }
                catch (Exception ex)
                {
                    // The entry's ToString serializes it to JSON for this log line.
                    log.WarnFormat("Could not send generic confirmation mail {0} for training {1}, user {2}, data {3}; exc.Message: {4}", _template.CodeKey, _itemId, toEntry.Recipient.Email, toEntry, ex.Message);
                }
            }
            return systemAddressedMails;
        }

        /// <summary>
        /// Builds at most one shared mail. For templates that support recipient assignment and
        /// address the affected user, the collections are rebuilt from the store, and if all of
        /// them are empty no mail is produced. Otherwise the store is not copied, and the
        /// collections keep only what was added to them directly; in this class that is the hotel
        /// source.
        /// </summary>
        private List<AddressedMail> Send()
        {
            if (_template.SupportsRecipientAssignment && _template.IsMessageForAffectedUser)
            {
                To.Clear();
                CC.Clear();
                Bcc.Clear();
                if (_recipientStore[MailRecipientType.To].Any())
                {
                    To.AddRange(_recipientStore[MailRecipientType.To].Keys.Select(a => new MailAddress(a)));
                }
                if (_recipientStore[MailRecipientType.CC].Any())
                {
                    CC.AddRange(_recipientStore[MailRecipientType.CC].Keys.Except(_recipientStore[MailRecipientType.To].Keys).Select(a => new MailAddress(a)));
                }
                if (_recipientStore[MailRecipientType.BCC].Any())
                {
                    Bcc.AddRange(_recipientStore[MailRecipientType.BCC].Keys.Except(_recipientStore[MailRecipientType.To].Keys).Except(_recipientStore[MailRecipientType.CC].Keys).Select(a => new MailAddress(a)));
                }

                // With no address in any of the three lists, an empty list is returned instead of
                // a mail without recipients.
                if (!To.Concat(CC).Concat(Bcc).Any())
                {
                    return new List<AddressedMail>();
                }
            }

            // Fallback for templates without recipient assignment. If nothing landed in To, the
            // affected user's business address becomes the To recipient, provided it contains '@'.
            // The untrimmed address is used as both the store key and the To entry.
            if (!_template.SupportsRecipientAssignment && To.Count == 0 && _affectedUserDetails != null)
            {
                var effectedUserEmail = TryParseValidEmail(_affectedUserDetails.BusinessEmail);
                if (!string.IsNullOrWhiteSpace(effectedUserEmail))
                {
                    AddUserDetailsEntryToStore(MailRecipientType.To, new RecipientEntry(_resourceLookup("AdminTool.General.Lists.RecipientType.EffectedUser"),
                            new MailRecipient()
                            {
                                Logon = _affectedUserDetails.Logon,
                                FirstName = _affectedUserDetails.FirstName,
                                LastName = _affectedUserDetails.LastName,
                                Email = _affectedUserDetails.BusinessEmail,
                                Gender = _affectedUserDetails.Gender,
                                LanguageId = _affectedUserDetails.LanguageId,
                                UserId = _affectedUserDetails.UserId.GetValueOrDefault()
                            })
                        );
                    To.Add(_affectedUserDetails.BusinessEmail);
                }
            }
            // Exactly one mail is returned on this path, even when To ended up empty.
            return new List<AddressedMail>() { GetAddressedMailFromProperties() };
        }

        /// <summary>
        /// Assembles a mail from the current From, To, CC and Bcc state; an override replaces the
        /// To list with that single address. Recipient details are attached only when the mail has
        /// exactly one To address, and then every entry of the To store is copied, keyed by
        /// address. For example, a mail with three To addresses gets no details, while a mail with
        /// one gets all To-store entries.
        /// </summary>
        private AddressedMail GetAddressedMailFromProperties(MailAddress toAddressOverride = null)
        {
            AddressedMail me = new AddressedMail();

            me.From = _fromAddress;
            me.CC.AddRange(CC.Cast<MailAddress>());
            me.Bcc.AddRange(Bcc.Cast<MailAddress>());

            if (toAddressOverride != null)
            {
                me.To.Add(toAddressOverride);
            }
            else
            {
                me.To.AddRange(To.Cast<MailAddress>());
            }

            if (me.To.Count == 1)
            {
                me.RecipientDetails.AddRange(_recipientStore[MailRecipientType.To].Select(kvp => new KeyValuePair<string, MailRecipient>(kvp.Key, kvp.Value.Recipient)));
            }

            return me;
        }

        /// <summary>
        /// Runs each recipient source whose template flag is not None and whose required id is
        /// present, and files the results under that flag's type. The sources run in a fixed order
        /// and the store keeps the first entry per address and type, so order decides the reason
        /// shown. For example, if the current user is also the affected user and both go to To, the
        /// entry carries the current-user reason. Custom recipients come last.
        /// </summary>
        private void AssignRecipients()
        {
            // Lookups use the sending mandator unless an affected user id is known; in that case
            // the user's own mandator_id is read from the user row and cast directly to Guid.
            Guid mandator_id = _sendingMandator.Id;
            if (_affectedUserId != null)
            {
                mandator_id = (Guid)BOUser.Select(_affectedUserId.Value)["mandator_id"];
            }

            // CurrentUser

            if (_template.CurrentUserReceive != MailRecipientType.None && _currentUser_id != null)
            {
                AddAddressByUserID(_currentUser_id.Value, _template.CurrentUserReceive, _resourceLookup("AdminTool.General.Lists.RecipientType.CurrentUser"));
            }

            // Affected User

            if (_template.AffectedUserReceive != MailRecipientType.None)
            {
                // The id wins over the details: with an id, the address is read fresh from the
                // user record; otherwise it comes from the supplied details.
                if (_affectedUserId != null || _affectedUserDetails != null)
                {
                    if (_affectedUserId != null)
                    {
                        AddAddressByUserID(_affectedUserId.Value, _template.AffectedUserReceive, _resourceLookup("AdminTool.General.Lists.RecipientType.EffectedUser"));
                    }
                    else if (_affectedUserDetails != null)
                    {
                        AddAffectedUser();
                    }
                }
            }

            // Specific Users

            if (_template.SpecificUsersReceive != MailRecipientType.None && _template.SpecificUsersGroupId != null)
            {
                // Adds members of the template's target group; the call returns early when the
                // group id resolves to no row.
                AddUsersToNotifyByTargetGroup(mandator_id, _template.SpecificUsersGroupId.Value);
            }

            // Specific Mail Addresses

            if (_template.NotificationMailAddressesReceive != MailRecipientType.None && !string.IsNullOrEmpty(_template.NotificationMailAddresses))
            {
                // The template's own extra addresses, given as one semicolon-separated string.
                AddSpecificMailAddresses(_template.NotificationMailAddressesReceive, _template.NotificationMailAddresses, _resourceLookup("AdminTool.General.Lists.RecipientType.TemplateNotification"));
            }

            // users with role

            if (_template.RoleReceive != MailRecipientType.None && _template.RoleId != null)
            {
                // Adds users holding the template's role; the role id is also formatted into the
                // reason text.
                AddUsersToNotifyByRole(mandator_id);
            }

            // users with organisation role

            if (_template.OrganisationRolesReceive != MailRecipientType.None && _affectedUserId != null)
            {
                // Needs the affected user, whose id is what the procedure selects by.
                AddUsersToNotifyByOrganisationRole(mandator_id, _affectedUserId.Value);
            }

            // target group managers

            if (_template.TargetGroupManagersReceive != MailRecipientType.None)
            {
                // Runs whenever the flag is set, even without a user or an item; a missing id is
                // simply not passed to the procedure.
                AddUsersToNotifyTargetGroupManagers(_template.TargetGroupManagersReceive, mandator_id, _affectedUserId, _itemId, _contextId, _resourceLookup("AdminTool.General.Lists.RecipientType.TargetGroupManagers"));
            }

            // users by item

            if (_template.UsersByItemReceive != MailRecipientType.None && _itemId != null)
            {
                // Uses the same procedure as the target group managers source, but with its own
                // flag and reason label, and only when an item is known.
                AddUsersToNotifyTargetGroupManagers(_template.UsersByItemReceive, mandator_id, _affectedUserId, _itemId, _contextId, _resourceLookup("AdminTool.General.Lists.RecipientType.UsersByItem"));
            }

            // users assigned to selfregistrationlink

            if (_template.UsersBySelfRegistrationLinkReceive != MailRecipientType.None && _itemId.HasValue)
            {
                // Here the item id is passed as the self-registration link id.
                AddUsersToNotifyBySelfRegistrationLink(mandator_id, _itemId.Value);
            }

            // training notification addresses

            if (_template.TrainingNotificationAddressesReceive != MailRecipientType.None && _itemId != null)
            {
                // The training's notificationMailAddresses column is used only when the row exists
                // and the value is neither DBNull nor empty.
                DataRow training = BOTraining.Select(mandator_id, _itemId.Value);
                if (training != null && training["notificationMailAddresses"] != DBNull.Value && !string.IsNullOrEmpty(training["notificationMailAddresses"].ToString()))
                {
                    AddSpecificMailAddresses(_template.TrainingNotificationAddressesReceive, training["notificationMailAddresses"].ToString(), _resourceLookup("AdminTool.General.Lists.RecipientType.TrainingNotificationAddresses"));
                }
            }

            // document notification addresses

            if (_template.DocumentNotificationAddressesReceive != MailRecipientType.None && _itemId != null)
            {
                // The document is loaded on behalf of the mandator's automatic script user;
                // without such a user, the document addresses are skipped.
                IDocumentData data = new BODocuments();
                var auto_user_id = BOUser.GetAutoScriptUser(mandator_id);
                DocumentModel _documentModel = null;

                if (auto_user_id != null)
                {
                    _documentModel = data.GetDocument(_itemId, mandator_id, auto_user_id.Value);
                }

                if (_documentModel != null && !string.IsNullOrEmpty(_documentModel.EmailAddresses))
                {
                    AddSpecificMailAddresses(_template.DocumentNotificationAddressesReceive, _documentModel.EmailAddresses, _resourceLookup("AdminTool.General.Lists.RecipientType.DocumentNotificationAddresses"));
                }
            }

            // trainers

            if (_template.TrainersReceive != MailRecipientType.None && _itemId != null)
            {
                // The item id is passed as the training whose trainers are notified.
                AddUsersToNotifyTrainers(mandator_id, _itemId.Value);
            }

            // trainer bosses

            if (_template.TrainerBossesReceive != MailRecipientType.None && _itemId != null)
            {
                AddUsersToNotifyTrainerBosses(mandator_id, _itemId.Value);
            }

            // organizer

            if (_template.TrainingOrganizerReceive != MailRecipientType.None && _itemId != null)
            {
                // Adds the training organizer; failures are caught and logged inside the call.
                AddUsersToNotifyTrainingOrganizer(mandator_id, _itemId.Value);
            }

            //trainingLocation

            if (_template.TrainingLocation != MailRecipientType.None && _itemId != null)
            {
                // If the item is a training with a location set, that location is used. If no
                // training matches, the item id itself is looked up as a training location. A
                // training without a location adds nothing.
                var training = BOTraining.Select(mandator_id, _itemId.Value);
                if (training != null && !training.IsNull("trainingLocation_id"))
                    AddAddressTrainingLocation((System.Guid)training["trainingLocation_id"]);

                if (training == null)
                {
                    var newTraining = BOTrainingLocations.GetTrainingLocation(_itemId.Value);
                    if (!newTraining.IsNull("id"))
                        AddAddressTrainingLocation((System.Guid)newTraining["id"]);
                }
            }

            //hotel

            if (_template.HotelReceive != MailRecipientType.None && _itemId != null)
            {
                // Hotels of the training event are considered only when affected-user details
                // exist. A hotel address is taken only when its trimmed value equals the affected
                // user's business address exactly, using an ordinal, case-sensitive comparison.
                var hotels = BOHotels.GetHotelsForTrainingEvent(_itemId.Value);
                if (hotels != null && _affectedUserDetails != null)
                {
                    foreach (DataRow hotel in hotels.Rows)
                    {
                        if (hotel != null && !hotel.IsNull("email"))
                        {
                            var email = TryParseValidEmail(hotel["email"]);
                            if (email != null && email.Equals(_affectedUserDetails.BusinessEmail))
                            {
                                // Unlike the other sources, this address is also added straight to
                                // the To, CC or Bcc collection, which Send uses when it does not
                                // copy the store.
                                AddMailAddressToSpecificCollection(_template.HotelReceive, email);
                                AddUserDetailsEntryToStore(_template.HotelReceive, new RecipientEntry(_resourceLookup("AdminTool.General.Lists.RecipientType.Hotel"), email));
                            }
                        }
                    }
                }
            }

            //organisationUnitManagers
            if (_template.OrganisationUnitManagersReceive != MailRecipientType.None && _affectedUserId != null)
            {
                //get organisationUnitsManager and do not send mails to Managers(given by setting in Backoffice)

                AddUsersToNotifyOrgUnitManagers(_affectedUserId.Value, _sendingMandator.MailNotificationManagersOfHigherOu);

                // With the mandator setting on, the call above is asked to exclude the case where
                // the affected user is a manager. When that user holds a Manager position in any
                // unit, the managers of higher units are added, under the same recipient type.
                if (_sendingMandator.MailNotificationManagersOfHigherOu)
                {
                    var usersAssignedOrgUnitsPositions = BOUsersOrganisations.GetUserAssignedOrgUnitsPositions(_affectedUserId.Value);
                    if (usersAssignedOrgUnitsPositions.Any(ou => ou.Position == OrganisationUnitPosition.Manager))
                    {
                        AddUsersToNotifyHigherOuManagers(_affectedUserId.Value);
                    }
                }
            }


            // organisationUnitDelegates
            if (_template.OrganisationUnitDelegatesReceive != MailRecipientType.None && _affectedUserId != null)
            {
                AddUsersToNotifyOrgUnitDelegates(mandator_id, _affectedUserId.Value);
            }

            // group mailboxes of organisation units
            if (_template.GroupMailboxReceive != MailRecipientType.None && _affectedUserId != null)
            {
                // Group mailbox addresses returned for the affected user and mandator are filed
                // under this one label.
                var label = _resourceLookup("AdminTool.General.Lists.RecipientType.GroupMailbox");
                var mailAddresses = BOMailTemplates.GetAllUserGroupboxMailAddresses(mandator_id, _affectedUserId.Value);
                AddGroupMailboxAddresses(_template.GroupMailboxReceive, mailAddresses, label);
            }

            // Custom recipients go last. FillOutIdOnlyRecipientDetails is called on the collection
            // before its entries are read, and each outer key is looked up as a resource to serve
            // as the reason.
            if (CustomRecipients.Any())
            {
                CustomRecipients.FillOutIdOnlyRecipientDetails();

                foreach (var customTypedRecipients in CustomRecipients)
                {
                    string reason = _resourceLookup(customTypedRecipients.Key);

                    foreach (var recipientBasedOnRole in customTypedRecipients.Value)
                    {
                        foreach (MailRecipient mailRecipient in recipientBasedOnRole.Value)
                        {
                            AddUserDetailsEntryToStore(recipientBasedOnRole.Key, new RecipientEntry(reason, mailRecipient));
                        }
                    }
                }
            }

        }

        private string TryParseValidEmail(object possiblyValidEmail)
        {
            if (possiblyValidEmail == null || possiblyValidEmail == DBNull.Value)
                return null;

            string trimmed = possiblyValidEmail.ToString().Trim();
            if (!trimmed.Contains("@"))
                return null;

            return trimmed;
        }

        private bool IsTemplateRecipientTypeAttributeAppropirateForIndividualSending()
        {
            if (_template.GroupMailboxReceive == MailRecipientType.To && _recipientStore[MailRecipientType.To].Count > 1)
            {
                return true;
            }
            return false;
        }

        // > Recipient Provider & Maps ----------------------------------

        private void AddAffectedUser()
        {
            // The trimmed address serves as both store key and recipient e-mail; a missing user id
            // becomes 0 in the recipient.
            var trimmed = TryParseValidEmail(_affectedUserDetails.BusinessEmail);
            if (trimmed == null)
                return;

            AddUserDetailsEntryToStore(_template.AffectedUserReceive, new RecipientEntry(_resourceLookup("AdminTool.General.Lists.RecipientType.EffectedUser"),
                new MailRecipient()
                {
                    Logon = _affectedUserDetails.Logon,
                    FirstName = _affectedUserDetails.FirstName,
                    LastName = _affectedUserDetails.LastName,
                    Email = trimmed,
                    Gender = _affectedUserDetails.Gender,
                    LanguageId = _affectedUserDetails.LanguageId,
                    UserId = _affectedUserDetails.UserId.GetValueOrDefault()
                })
            );
        }

        /// <summary>
        /// Reads the location's email column and stores a usable address as an address-only entry
        /// with UserId -1 under the template's training-location type.
        /// </summary>
        private void AddAddressTrainingLocation(System.Guid trainingLocation_id)
        {
            var trainingLocation = BOTrainingLocations.GetTrainingLocation(trainingLocation_id);
            var trimmed = TryParseValidEmail(trainingLocation["email"]);

            if (trimmed != null)
            {
                AddUserDetailsEntryToStore(_template.TrainingLocation, new RecipientEntry(_resourceLookup("AdminTool.General.Lists.RecipientType.TrainingLocation"), trimmed));
            }
        }

        /// <summary>
        /// Reads the user row and builds a full recipient from its columns, skipping users without
        /// a usable address. Gender and language go through CommonHelper.GetInt with 0 as the
        /// second argument.
        /// </summary>
        private void AddAddressByUserID(int userId, MailRecipientType recipientType, string reason)
        {
            var recipientRow = BOUser.Select(userId);
            var trimmed = TryParseValidEmail(recipientRow["email"]);

            if (trimmed == null)
                return;

            AddUserDetailsEntryToStore(recipientType, new RecipientEntry(reason,
                new MailRecipient()
                {
                    UserId = userId,
                    Logon = recipientRow["descUserCn"].ToString(),
                    FirstName = recipientRow["Vorname"].ToString(),
                    LastName = recipientRow["Nachname"].ToString(),
                    Email = trimmed,
                    Gender = (Gender)CommonHelper.GetInt(recipientRow["gender"], 0),
                    LanguageId = CommonHelper.GetInt(recipientRow["language_id"], 0)
                })
            );
        }

        /// <summary>
        /// Keeps the first entry for an address: a later entry with the same address under the same
        /// type, in any letter case, is ignored, so the earlier reason stays. The address is used
        /// as stored, without trimming or an '@' check, so callers that need those checks must run
        /// them first.
        /// </summary>
        private void AddUserDetailsEntryToStore(MailRecipientType recipientType, RecipientEntry entry)
        {
            if (_recipientStore[recipientType].ContainsKey(entry.Recipient.Email))
                return;

            _recipientStore[recipientType].Add(entry.Recipient.Email, entry);
        }

        /// <summary>
        /// Stores only the address part of each MailAddress, without its display name, as a bare
        /// recipient.
        /// </summary>
        private void AddGroupMailboxAddresses(MailRecipientType recipientType, List<MailAddress> groupMailboxAddresses, string reason)
        {
            foreach (MailAddress m in groupMailboxAddresses)
            {
                AddUserDetailsEntryToStore(recipientType, new RecipientEntry(reason, new MailRecipient { Email = m.Address }));
            }
        }

        private void AddUserEntry(MailRecipientType recipientType, RecipientEntry entry)
        {
            if (entry == null || string.IsNullOrEmpty(entry.Recipient.Email) || !entry.Recipient.Email.Contains("@"))
                return;

            entry.Recipient.Email = entry.Recipient.Email.Trim();

            if (!_recipientStore[recipientType].ContainsKey(entry.Recipient.Email))
                _recipientStore[recipientType].Add(entry.Recipient.Email, entry);
        }

        /// <summary>
        /// Routes an address to the working collection of the given type; any other type, such as
        /// None, is ignored.
        /// </summary>
        private void AddMailAddressToSpecificCollection(MailRecipientType recipientType, string address)
        {
            switch (recipientType)
            {
                case MailRecipientType.To:
                    AddMailAddress(To, address);
                    break;
                case MailRecipientType.CC:
                    AddMailAddress(CC, address);
                    break;
                case MailRecipientType.BCC:
                    AddMailAddress(Bcc, address);
                    break;
                default:
                    return;
            }
        }

        private bool AddMailAddress(MailAddressCollection addressCollection, string address)
        {
            return AddMailAddress(addressCollection, address, null);
        }

        /// <summary>
        /// Adds an address to a working collection and reports success. When no name is given, the
        /// name used in the log text is derived by reference comparison against To, CC and Bcc; a
        /// caller-supplied collection stays unnamed. Any exception from Add, such as one for a
        /// malformed address, is logged with the template and mandator and turned into false.
        /// </summary>
        private bool AddMailAddress(MailAddressCollection addressCollection, string address, string collectionName)
        {
            if (collectionName == null)
            {
                if (addressCollection == To) collectionName = "To";
                else if (addressCollection == CC) collectionName = "CC";
                else if (addressCollection == Bcc) collectionName = "BCC";
            }

            try
            {
                addressCollection.Add(address);
                return true;
            }
            catch (Exception e)
            {
                log.Warn(string.Format("Invalid {0}-address: {1} for mail-template: {2} (mandator: {3})", collectionName, address, _template.CodeKey, _sendingMandator.Name), e);
                return false;
            }
        }

        /// <summary>
        /// Maps each result row to an entry and stores it, skipping rows without a usable address
        /// and addresses already present for this type.
        /// </summary>
        private void AddNotificationUsers(MailRecipientType recipientType, DataTable table)
        {
            foreach (DataRow row in table.AsEnumerable())
            {
                var entry = MapUserDetailsEntry(row);
                if (entry != null && !_recipientStore[recipientType].ContainsKey(entry.Recipient.Email))
                {
                    _recipientStore[recipientType].Add(entry.Recipient.Email, entry);
                }
            }
        }

        /// <summary>
        /// The procedure-backed sources share one pattern. The localized reason, mandator and key
        /// id go in as parameters, and the first result table is mapped row by row through
        /// AddNotificationUsers. The connection is closed in finally, even when the query throws.
        /// MapUserDetailsEntry reads the reason from a 'reason' column when the result has one.
        /// </summary>
        private void AddUsersToNotifyBySelfRegistrationLink(Guid mandator_id, Guid selfRegistrationLink_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.UsersBySelfRegistrationLink")));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@selfRegistrationLink_id", selfRegistrationLink_id));

            try
            {
                AddNotificationUsers(_template.UsersBySelfRegistrationLinkReceive,
                    dbAccess.GetDataSetRows("sp_GetUsersToNotifyBySelfRegistrationLink", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Selects by the affected user's id rather than by an item.
        /// </summary>
        private void AddUsersToNotifyByOrganisationRole(Guid mandator_id, int user_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.OrganisationRoles")));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@user_id", user_id));

            try
            {
                AddNotificationUsers(_template.OrganisationRolesReceive,
                    dbAccess.GetDataSetRows("sp_GetUsersToNotifyByOrganisationRole", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// The resource text is used as a format string with the role id filling its first
        /// placeholder.
        /// </summary>
        private void AddUsersToNotifyByRole(Guid mandator_id)
        {

            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter("@reason", string.Format(_resourceLookup("AdminTool.General.Lists.RecipientType.UsersByRole"), _template.RoleId)),
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@role_id", _template.RoleId)
            };

            try
            {
                AddNotificationUsers(_template.RoleReceive, dbAccess.GetDataSetRows("sp_GetUsersToNotifyByRole", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Stops without querying when the target group id has no row; otherwise the group's
        /// titleForLearners is formatted into the reason.
        /// </summary>
        private void AddUsersToNotifyByTargetGroup(Guid mandator_id, int targetGroup_id)
        {
            // fetch target group title
            var targetGroupRow = BOTargetGroup.SelectByID(targetGroup_id.ToString());
            if (targetGroupRow == null)
                return;

            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter("@reason", string.Format(_resourceLookup("AdminTool.General.Lists.RecipientType.SpecificUsers"), targetGroupRow["titleForLearners"])),
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@targetGroup_id", targetGroup_id)
            };

            try
            {
                AddNotificationUsers(_template.SpecificUsersReceive, dbAccess.GetDataSetRows("sp_GetUsersToNotifyByTargetGroup", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Adds users to notification stack if they are target group managers.
        /// </summary>
        /// <param name="recipientType"></param>
        /// <param name="mandator_id"></param>
        /// <param name="user_id">(Optional) If set, sends notification only to those target group managers, which manage the given user (parameter can be null).</param>
        /// <param name="moduleItem_id">(Optional) If set, sends notification only to those target group managers, which are assigned to this trainingID (parameter can be null).</param>
        /// <param name="contextId"></param>
        /// <param name="reason"></param>
        private void AddUsersToNotifyTargetGroupManagers(MailRecipientType recipientType, Guid mandator_id, int? user_id, Guid? moduleItem_id, Guid? contextId, string reason)
        {
            // The context id is declared with an explicit UniqueIdentifier type because its value
            // may be null, and no type could be inferred from a null. User and item ids are added
            // only when present, so the procedure receives only the filters that apply.
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@reason", reason));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@context_id", SqlDbType.UniqueIdentifier) { Value = contextId });

            if (user_id != null)
            {
                parms.Add(new SqlParameter("@user_id", user_id));
            }

            if (moduleItem_id != null)
            {
                parms.Add(new SqlParameter("@moduleItem_id", moduleItem_id));
            }

            try
            {
                AddNotificationUsers(recipientType, dbAccess.GetDataSetRows("sp_GetUsersToNotifyTargetGroupManagers", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Gets all users from the given users organisation unit except
        /// if the given user is manager of the organisation unit he or she is
        /// part of
        /// -> for these cases check for the managers of upper ou's
        //  -> also check for hierarchies!
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="excludeUserWhenIsManager"></param>
        private void AddUsersToNotifyOrgUnitManagers(int user_id, bool excludeUserWhenIsManager)
        {
            // The flag is sent as 1 or 0. Unlike the try/finally sources, DbAccess is disposed by
            // the using block here instead of calling CloseConnection.
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.OrgUnitManagers")),
                new SqlParameter("@user_id", user_id),
                new SqlParameter("@exclude_user_manager", excludeUserWhenIsManager ? 1 : 0)
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                AddNotificationUsers(_template.OrganisationUnitManagersReceive,
                    dbAccess
                        .GetDataSetRows("sp_GetUsersToNotifyOrganisationUnitManagers", parms)
                        .Tables[0]);
            }
        }

        /// <summary>
        /// Gets all users from the given users organisation units to notify
        /// </summary>
        /// <param name="mandator_id"></param>
        /// <param name="user_id"></param>
        private void AddUsersToNotifyOrgUnitDelegates(Guid mandator_id, int user_id)
        {
            // Same pattern as the managers source, with the mandator passed as well.
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.OrgUnitDelegates")),
                new SqlParameter("@mandator_id", mandator_id),
                new SqlParameter("@user_id", user_id)
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                AddNotificationUsers(_template.OrganisationUnitDelegatesReceive,
                    dbAccess
                        .GetDataSetRows("sp_GetUsersToNotifyOrganisationUnitDelegates", parms)
                        .Tables[0]);
            }
        }

        /// <summary>
        /// Called only when the mandator setting is on and the affected user is a manager in some
        /// unit. Its results go under the organisation-unit managers type with the same reason
        /// label.
        /// </summary>
        private void AddUsersToNotifyHigherOuManagers(int user_id)
        {
            List<SqlParameter> parms = new List<SqlParameter>()
            {
                new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.OrgUnitManagers")),
                new SqlParameter("@user_id", user_id)
            };

            using (DbAccess dbAccess = new DbAccess())
            {
                AddNotificationUsers(_template.OrganisationUnitManagersReceive,
                    dbAccess
                        .GetDataSetRows("sp_GetUsersToNotifyHigherOuManagers", parms)
                        .Tables[0]);
            }
        }

        private void AddUsersToNotifyTrainerBosses(Guid mandator_id, Guid training_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.TrainerBosses")));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@training_id", training_id));

            try
            {
                AddNotificationUsers(_template.TrainerBossesReceive, dbAccess.GetDataSetRows("sp_GetUsersToNotifyTrainerBosses", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Reads the training's organizer id and asks the mandator for that organizer's address.
        /// Any failure, for example a missing training row or an organizer value that is not a
        /// Guid, is logged as an error and skipped, so the other sources still run.
        /// </summary>
        private void AddUsersToNotifyTrainingOrganizer(Guid mandator_id, Guid training_id)
        {
            try
            {
                Guid? organizer_id = (Guid)BOTraining.Select(mandator_id, training_id)["organizer_id"];
                var currMandator = BOMandator.GetMandator(mandator_id);
                AddUserDetailsEntryToStore(_template.TrainingOrganizerReceive, new RecipientEntry(_resourceLookup("AdminTool.General.Lists.RecipientType.TrainingOrganizer"),
                    currMandator.GetOrganizerEmail(organizer_id)));
            }
            catch (Exception e)
            {
                log.Error("Could not add organizer to recipients", e);
            }
        }

        private void AddUsersToNotifyTrainers(Guid mandator_id, Guid training_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(new SqlParameter("@reason", _resourceLookup("AdminTool.General.Lists.RecipientType.Trainers")));
            parms.Add(new SqlParameter("@mandator_id", mandator_id));
            parms.Add(new SqlParameter("@training_id", training_id)); //target training id

            try
            {
                AddNotificationUsers(_template.TrainersReceive, dbAccess.GetDataSetRows("sp_GetUsersToNotifyTrainers", parms).Tables[0]);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Summarises the CC recipients only, one line each as 'reason: first last', joined with
        /// CRLF. A null reason prints as '???', and address-only entries have no names. The store
        /// is filled by GenerateAddressedMails, so call this afterwards.
        /// </summary>
        public string GetNotificationUserList()
        {
            return string.Join("\r\n", _recipientStore[MailRecipientType.CC].Values.Select(entry => string.Format("{0}: {1} {2}", entry.Reason ?? "???", entry.Recipient.FirstName, entry.Recipient.LastName)));
        }

        /// <summary>
        /// Turns one procedure result row into an entry; rows without a usable address yield null.
        /// The 'reason' and 'gender' columns are optional, defaulting to empty and none, while
        /// email, user_id, firstname, lastname and logonname must exist or indexing throws. The
        /// user id goes through CommonHelper.GetInt with -1 as the second argument.
        /// </summary>
        private RecipientEntry MapUserDetailsEntry(DataRow userDetails)
        {
            var trimmed = TryParseValidEmail(userDetails["email"]);

            if (trimmed == null)
                return null;

            string reason = string.Empty;
            if (userDetails.Table.Columns.Contains("reason"))
            {
                reason = userDetails["reason"].ToString();
            }

            Gender gender = Gender.none;
            if (userDetails.Table.Columns.Contains("gender") && !userDetails.IsNull("gender"))
            {
                // The value is unboxed straight into Gender, which needs the column to hold an
                // int.
                gender = (Gender)userDetails["gender"];
            }

            return new RecipientEntry(reason, new MailRecipient()
            {
                UserId = CommonHelper.GetInt(userDetails["user_id"], -1),
                Email = trimmed,
                FirstName = userDetails["firstname"].ToString(),
                LastName = userDetails["lastname"].ToString(),
                Logon = userDetails["logonname"].ToString(),
                Gender = gender
            });
        }

        private void AddSpecificMailAddresses(MailRecipientType recipientType, string addressesBySemicolon, string reason)
        {
            foreach (string part in addressesBySemicolon.Split(';'))
            {
                var a = TryParseValidEmail(part);
                if (a != null && !_recipientStore[recipientType].ContainsKey(a))
                {
                    _recipientStore[recipientType].Add(a, new RecipientEntry(reason, a));
                }
            }
        }

        /// <summary>
        /// Creates a DataRow that looks like a DataRow on which gets returned from a SQL stored procedure. It's then
        /// used in the process of creating the AddressedMail model.
        /// </summary>
        /// <param name="userData">A user data object from which the aren't taken</param>
        /// <returns>A DataRow resembling a row of the resultset of a SQL procedure that returns user data.</returns>
        private DataRow ConvertUserDataToRow(UserBasicDetails userData)
        {
            DataRow _row = new DataTable("Recipients")
            {
                Columns = {
                    { UserDataColumns.UserId, typeof(int) },
                    { UserDataColumns.LogonName, typeof(string) },
                    { UserDataColumns.Firstname, typeof(string) },
                    { UserDataColumns.Lastname, typeof(string) },
                    { UserDataColumns.Email, typeof(string) },
                    { UserDataColumns.LanguageId, typeof(int) },
                    { UserDataColumns.Gender, typeof(int) },
                }
            }.NewRow();

            if (userData.UserId != null)
            {
                _row[UserDataColumns.UserId] = userData.UserId;
            }
            else if (_affectedUserId != null)
            {
                _row[UserDataColumns.UserId] = _affectedUserId;
            }

            if (!string.IsNullOrEmpty(userData.BusinessEmail))
            {
                _row[UserDataColumns.Email] = userData.BusinessEmail;
            }

            _row[UserDataColumns.LogonName] = string.IsNullOrEmpty(userData.Logon) ? string.Empty : userData.Logon;
            _row[UserDataColumns.Firstname] = string.IsNullOrEmpty(userData.FirstName) ? string.Empty : userData.FirstName;
            _row[UserDataColumns.Lastname] = string.IsNullOrEmpty(userData.LastName) ? string.Empty : userData.LastName;
            _row[UserDataColumns.LanguageId] = userData.LanguageId;
            _row[UserDataColumns.Gender] = (int)userData.Gender;

            return _row;
        }

        private class UserDataColumns
        {
            public static readonly string UserId = "user_id";
            public static readonly string LogonName = "login";
            public static readonly string Firstname = "firstname";
            public static readonly string Lastname = "lastname";
            public static readonly string Email = "email";
            public static readonly string LanguageId = "language_id";
            public static readonly string Gender = "gender";
        }

        /// <summary>
        /// Pairs a recipient with the localized reason it was added for; the reason orders
        /// SendIndividual's mails and feeds GetNotificationUserList.
        /// </summary>
        private class RecipientEntry
        {
            public RecipientEntry(string reason, MailRecipient recipient) { Reason = reason; Recipient = recipient; }
            /// <summary>
            /// Address-only recipients get UserId -1 and no names.
            /// </summary>
            public RecipientEntry(string reason, string email) { Reason = reason; Recipient = new MailRecipient { UserId = -1, Email = email }; }

            public MailRecipient Recipient { get; set; }
            public string Reason { get; set; }

            /// <summary>
            /// JSON form used in SendIndividual's warning log.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }
}
