/*
 * Holds one mail template's settings as mapped from storage: its id and code keys, mandator, audit
 * data, activation state, sender and signature types, and a MailRecipientType for each kind of
 * recipient that says how that group receives the mail. Two private fields back both the current
 * properties and obsolete aliases with older spellings, so a mapper writing to either name updates
 * the same value. The category is stored as an integer and exposed as an enum through a computed
 * property.
 */
using System;

using Veldabex.Core.Enums;
using Veldabex.Core.Enums.MailTemplate;
using WELRODOR.Utils;


namespace Veldabex.Core.DTO
{

    public class MailTemplate
    {
        /// <summary>
        /// Single store for AffectedUserReceive and the obsolete EffectedUserReceive; both
        /// properties read and write this one field.
        /// </summary>
        private MailRecipientType _affectedUserReceive;
        /// <summary>
        /// Single store for IsMessageForAffectedUser and the obsolete IsMessageForEffectedUser, so
        /// a value set through either name is seen through the other.
        /// </summary>
        private bool _isMessageForAffectedUser;
        public Guid Id { get; set; }
        public string CodeKey { get; set; }
        public string ParentCodeKey { get; set; }
        public Guid MandatorId { get; set; }
        public bool IsSysMessage { get; set; }
        public int CategoryId { get; set; }
        public bool Activated { get; set; }
        public DateTime Created { get; set; }
        public int CreatedByUserId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Modified { get; set; }
        public int ModifiedByUserId { get; set; }
        public string ModifiedBy { get; set; }
        public bool SupportsRecipientAssignment { get; set; }
        public bool IsMessageForAffectedUser
        {
            get { return _isMessageForAffectedUser; }
            set { _isMessageForAffectedUser = value; }
        }
        public int? SpecificUsersGroupId { get; set; }
        public string NotificationMailAddresses { get; set; }
        public int? RoleId { get; set; }
        public Guid? VariantId { get; set; }

        public MailRecipientType CurrentUserReceive { get; set; }
        public MailRecipientType AffectedUserReceive
        {
            get { return _affectedUserReceive; }
            set { _affectedUserReceive = value; }
        }
        public MailRecipientType SpecificUsersReceive { get; set; }
        public MailRecipientType NotificationMailAddressesReceive { get; set; }
        public MailRecipientType RoleReceive { get; set; }
        public MailRecipientType OrganisationRolesReceive { get; set; }
        public MailRecipientType TargetGroupManagersReceive { get; set; }
        public MailRecipientType UsersByItemReceive { get; set; }
        public MailRecipientType TrainingNotificationAddressesReceive { get; set; }
        public MailRecipientType DocumentNotificationAddressesReceive { get; set; }
        public MailRecipientType TrainersReceive { get; set; }
        public MailRecipientType TrainerBossesReceive { get; set; }
        public MailRecipientType UsersBySelfRegistrationLinkReceive { get; set; }
        public MailRecipientType TrainingOrganizerReceive { get; set; }
        public MailRecipientType TrainingLocation { get; set; }
        public MailRecipientType HotelReceive { get; set; }
        public MailRecipientType OrganisationUnitManagersReceive { get; set; }
        public MailRecipientType OrganisationUnitDelegatesReceive { get; set; }
        public MailRecipientType GroupMailboxReceive { get; set; }

        public MailTemplateSenderType SenderType { get; set; }

        public MailTemplateSignatureType SignatureType { get; set; }

        /// <summary>
        /// Recomputed on each read from CategoryId through CommonHelper.GetInt and a cast; the cast
        /// itself does not check that the number names a member of MailTemplateCategoryType.
        /// </summary>
        public MailTemplateCategoryType MailTemplateCategory => (MailTemplateCategoryType)CommonHelper.GetInt(CategoryId);

        /// <remarks>
        /// Here only to allow the mapping of the old misspelled column name, please use 'IsMessageForAffectedUser'
        /// </remarks>
        [Obsolete("Here only to allow the mapping of the old misspelled column name, please use 'IsMessageForAffectedUser'")]
        public bool IsMessageForEffectedUser
        {
            // Reads and writes the same field as IsMessageForAffectedUser, so the two names can
            // never disagree.
            get { return _isMessageForAffectedUser; }
            set { _isMessageForAffectedUser = value; }
        }

        /// <remarks>
        /// Here only to allow the mapping of the old misspelled column name, please use 'AffectedUserReceive'
        /// </remarks>
        [Obsolete("Here only to allow the mapping of the old misspelled column name, please use 'AffectedUserReceive'")]
        public MailRecipientType EffectedUserReceive
        {
            // Uses the same field as AffectedUserReceive; a value set through either name is
            // returned by both.
            get { return _affectedUserReceive; }
            set { _affectedUserReceive = value; }
        }
    }
}
