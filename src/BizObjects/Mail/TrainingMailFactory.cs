/*
 * Supplies the mail sender and the placeholder fillers for training-action mails. GetMailSender
 * wraps the context in a MessagePlaceholderCombiner and passes this object as its filler
 * initialiser, so the combiner calls back into InitialiseFillers and InitialisePersonalisedFillers
 * with the template's placeholders. Both initialisers build a fixed set of candidate fillers and
 * keep only those that fill at least one placeholder of the template. MailData falls back to a
 * BOMail instance on first read unless one has been assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// A MailConstructor for the DTO ITrainingActionContext.
    /// </summary>
    /// 
    /// <seealso cref="Veldabex.BizObjects.Mail.IMailSenderFactory{T}"/>
    /// <seealso cref="Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFillerInitialiser{T}"/>
    [ComVisible(true)]
    [Serializable]
    public class TrainingMailFactory : IMailSenderFactory<ITrainingActionContext>, IPlaceholderFillerInitialiser<ITrainingActionContext>
    {
        private IMailData _mailData;

        #region IMailSenderFactory Implementation

        /// <summary>
        /// Creates a BOMail lazily on first read. Assigning null makes the next read create a fresh
        /// one.
        /// </summary>
        public IMailData MailData
        {
            get
            {
                if (_mailData == null)
                {
                    _mailData = new BOMail();
                }
                return _mailData;
            }
            set
            {
                _mailData = value;
            }
        }

        /// <summary>
        /// Both arguments are required; a null throws ArgumentNullException before anything is
        /// built.
        /// </summary>
        public IMailSender GetMailSender(string mailTemplateName, ITrainingActionContext context)
        {
            if (mailTemplateName == null)
            {
                throw new ArgumentNullException("mailTemplateName");
            }
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            MessagePlaceholderCombiner<ITrainingActionContext> combiner = new MessagePlaceholderCombiner<ITrainingActionContext>(context, this, new ActionExecutingUser());
            CustomMailRecipients customMailRecipients = null;

            // The alternate manager, if any, receives the mail in CC.
            if (context.AlternateManagerId.HasValue)
            {
                // The custom recipient list exists only when there is an alternate manager;
                // otherwise customRecipients is passed as null.
                customMailRecipients = new CustomMailRecipients();
                customMailRecipients.AddUniqueRecipientByUserId("AdminTool.General.Lists.RecipientType.AlternateManager", MailRecipientType.CC, context.AlternateManagerId.Value);
            }

            return new CoordinatedMailSender(mailTemplateName, context, combiner, customRecipients: customMailRecipients);
        }

        #endregion

        #region IPlaceholderFillerInitialiser Implementation

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingActionContext context, IActionExecutingUser executingUser)
        {
            // Placeholders refer to the affected user when the context has one with an id, and
            // otherwise to the executing user.
            int affectedUser = context.AffectedUserDetails != null && context.AffectedUserDetails.UserId.HasValue ? context.AffectedUserDetails.UserId.Value : context.ExecutingUserId;

            // Failed preconditions are looked up on every call, even when the template has no
            // hotel placeholder. A missing training id is passed as Guid.Empty.
            string failedPreconditions = BOTrainingAction.FillFailedPreconditions(context.MandatorId, context.TrainingId ?? Guid.Empty, affectedUser);
            // All candidates are constructed before filtering, so context.TrainingData must not be
            // null here. FindMatchingFillers keeps a filler if any of its PlaceholdersFilled
            // appears in the template list, and it keeps this order.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
            {   new TrainingEventHotelPlaceholderFiller(affectedUser,context.TrainingId ?? Guid.Empty, failedPreconditions),
                new TrainingActionContextPlaceholderFiller(context),
                new RecipientNamesPlaceholderFiller(),
                new ConfirmationLinkPlaceholderFiller(context.UrlRoot, context.TrainingId ?? Guid.Empty),
                new TrainingEventPlaceholderFiller(context, executingUser),
                new TrainingEventFeedbackPlaceholderFiller(context, executingUser),
                new TrainingTitlePlaceholderFiller(context),
                new TrainerPlaceholderFiller(context),
                new EducationTimePlaceholderFiller(context),
                new ContactPersonPlaceholderFiller(context, executingUser),
                new OvernightPlaceholderFiller(context, executingUser),
                new TrainingRoomPlaceholderFiller(context),
                new TrainingLocationPlaceholderFiller(context.TrainingData.TrainingLocationID, affectedUser),
                new TrainingRejectPlaceholderFiller(context, executingUser),
                new VirtualTrainingPlaceholderFiller(context.MandatorId, context.ExecutingUserId, context.TrainingId ?? Guid.Empty, context.TrainingData.IsVirtual),
                new TrainingExternalLinkPlaceholderFiller(context.TrainingData.ExternalLink,context.TrainingData.ExternalLinkLabel),
                new TrainingParticipantsPlaceholderFiller(context)
            });
        }

        /// <summary>
        /// The personalised fillers depend only on the context's resource lookup. They cover
        /// salutation and signature plus per-recipient data and are filtered the same way.
        /// </summary>
        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingActionContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>()
            {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup),
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, true, true),
            });
        }

        #endregion
    }
}
