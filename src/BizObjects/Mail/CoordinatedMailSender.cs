using log4net;
using log4net.Util;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.MailAddressGenerators;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail {
    /// <summary>
    /// Sends one template-based mail through the coordinated pipeline. The template, sender and
    /// recipients are resolved from the mandator, the affected user and the context.
    /// </summary>
    [ComVisible(true)]
    public class CoordinatedMailSender : IMailSender {

        private static readonly ILog log = LogManager.GetLogger(typeof(CoordinatedMailSender));
        
        private readonly string _mailTemplateName;
        private readonly ICoordinatedMailContext _context;
        private readonly Mandator _mailMandator;
        private readonly IPlaceholderCombiner _combiner;
        private readonly Guid? _contextId;

        private readonly CustomMailRecipients _customRecipients;
        
        /// <summary>
        /// The mandator is looked up once, from context.MandatorId, so context must not be null.
        /// Every later lookup in this instance uses that mandator.
        /// </summary>
        public CoordinatedMailSender(string mailTemplateName, ICoordinatedMailContext context, IPlaceholderCombiner combiner, Guid? contextId = null, CustomMailRecipients customRecipients = null) {
            _mailTemplateName = mailTemplateName;
            _context = context;
            _mailMandator = BOMandator.GetMandator(context.MandatorId);
            _combiner = combiner;
            _contextId = contextId;
            _customRecipients = customRecipients;
        }

        /// <summary>
        /// Builds one message with the shared placeholders filled. It then sends one mail per
        /// addressed mail from the recipient generator, filling the personalised placeholders again
        /// before each send. The base template must exist for the mandator, because its CodeKey is
        /// read unconditionally.
        /// </summary>
        public Result SendEmail(MailRecipient recipient, MailAddress fromAddress = null
            , int? userId = null, string alternateViewMIME = null, string alternateViewContents = null, IBaseAttachmentGenerator attachmentGenerator = null)
        {
            MailTemplate mailTemplate = null;

            // Look for a variant on the mail template first if we have an affected user
            Func<string, string> resourceStringLookup = res => _mailMandator.ResourceString(recipient.LanguageId, res);
            // This is computed before anything else because the same ID drives the variant lookup,
            // the affected-user fallback, the OU props and the recipient generator.
            var lookupUserId = GetAffectedUserId(recipient, userId, _context);
            if (lookupUserId != null) {
                mailTemplate = BOMailTemplates.GetMailTemplateOUVariantForUser(lookupUserId.Value, _mailTemplateName);

                // A missing variant is not fatal - log it and fall back to the base template.
                if (mailTemplate == null) {
                    log.ErrorFormat("For affected user ID '{0}' and base mail template '{1}' failed when trying retrieve an OU variant template.  This will fall back to the base template but the handling for this template needs to be updated.  See bug 33376.", lookupUserId.Value, _mailTemplateName);
                }
            }

            // Try to look up the mail template if there's no direct match for variant or fallback to base
            if (mailTemplate == null)
                mailTemplate = BOMailTemplates.GetMailTemplate(_mailMandator.Id, _mailTemplateName);

            // We need to make sure the user has at least mandator, email level basic details, if it's purely
            // minimal mailing we might not have any of that.  
            if (_context.AffectedUserDetails == null && lookupUserId != null) {
                // This must run before the message is constructed, since the message takes
                // AffectedUserDetails at construction. If the context's setter discards the value,
                // the details stay null.
                _context.AffectedUserDetails = new UserBasicDetails {
                    UserId = lookupUserId,
                    LanguageId = recipient.LanguageId
                };
            }    
            
            var message = new RefactoredVeldabexMailMessage(
                _mailMandator,
                    mailTemplate.CodeKey,
                    recipient.LanguageId,
                    _context.ExecutingUserId,
                    _context.AffectedUserDetails,
                    _context.ItemId
            );
            
            // The sender address and signature depend on the template's category, sender type and
            // signature type, not on the recipient.
            var props = MailOUPropsGeneratorFactory.GetMailAddressGenerator(mailTemplate.MailTemplateCategory, mailTemplate.SenderType, mailTemplate.SignatureType)
                .GenerateOrgUnitMailTemplateProps(_mailMandator, _context, lookupUserId, recipient.LanguageId);

            // Set From before creating the recipient generator, which is handed message.From.
            message.From = props.OUMailAddress;
     
            // The signature is applied only in the per-mail personalised pass, not in the shared
            // pass below.
            var personalisationPlaceholders = new Dictionary<string, string> {
                { PlaceHolderKeys.Signature, props.OUMailSignature }
            };
            var recipientGenerator = new StandardRecipientGenerator(mailTemplate, _mailTemplateName, resourceStringLookup, _mailMandator, message.From
                                                                    , lookupUserId, _context.ItemId, _context.AffectedUserDetails
                                                                    , _context.ExecutingUserId, _contextId);

            // Custom recipients are merged into the generated recipients before the addressed mails are built
            if (_customRecipients != null) {
                // Merge these before GenerateAddressedMails, or the custom recipients would not
                // appear in the addressed mails.
                recipientGenerator.CustomRecipients.MergeCustomRecipients(_customRecipients);
            }

            var addressedMails = recipientGenerator.GenerateAddressedMails();

            // These placeholders do not add any personalisation to the message, so all messages will share the one
            // populated with these placeholders
            _combiner.CombineMessageAndPlaceholders(
                message.MessageSubjectTemplate,
                message.MessageBodyTemplate,
                message.AllTemplatePlaceholders,
                message.PlacerholderData,
                recipient);

            // The recipient generator has knowledge of the created CustomMailRecipients so we leave the
            // combination of those to it.  It has no knowledge of what templates will reference the
            // notification user list so we perform that check here.
            if (message.AllTemplatePlaceholders.Contains(PlaceHolderKeys.NotificationUserList)) {
                // We only want to set this for the email addresses if the placeholder value is null, since 
                // the NotificationUserList should be tied to the effective user (or maybe executing user)
                // And not the potential recipient(or maybe multiple recipients)
                if (!message.PlacerholderData.ContainsKey(PlaceHolderKeys.NotificationUserList)
                    || string.IsNullOrEmpty(message.PlacerholderData[PlaceHolderKeys.NotificationUserList])) {
                    // This runs after the shared combine, so a non-empty value from the combiner
                    // is kept. The generator's list is used only when the key is missing or empty.
                    message.PlacerholderData[PlaceHolderKeys.NotificationUserList] = recipientGenerator.GetNotificationUserList();
                }
            }


            if (attachmentGenerator != null) {
                // Attachment IDs are taken from the body after the shared placeholder pass and
                // before any personalisation.
                message.AttachmentIds = attachmentGenerator.GetAttachmentIDs(message.Body);
            }

            if (_contextId != null) {
                message.ContextID = _contextId;
            }

            if (_context.DateToSend != null) {
                // The cast cannot fail because of the null check. Without a context date, the
                // message keeps its own DateToSend.
                message.DateToSend = (DateTime)_context.DateToSend;
            }

            message.AlternateViewMIME = alternateViewMIME;
            message.AlternateViewContents = alternateViewContents;

            // The same message object is reused for every addressed mail. Personalised
            // placeholders are recombined on each pass, so the order is: combine, then send.
            foreach (var addressedMail in addressedMails) {

                // If the mail goes to exactly one known address, personalise it for that recipient's details.
                MailRecipient assumedTargetRecipient = recipient;
                // Personalisation falls back to the caller's recipient when there are zero or
                // several To addresses, or when the single address has no entry in
                // RecipientDetails.
                if (addressedMail.To != null && addressedMail.To.Count == 1)
                {
                    if (addressedMail.RecipientDetails.ContainsKey(addressedMail.To[0].Address))
                    {
                        assumedTargetRecipient = addressedMail.RecipientDetails[addressedMail.To[0].Address];
                    }
                }

                _combiner.CombineMessageAndPersonalisedPlaceholders(
                    message.MessageSubjectTemplate,
                    message.MessageBodyTemplate,
                    message.AllTemplatePlaceholders,
                    message.PlacerholderData,
                    assumedTargetRecipient,
                    personalisationPlaceholders);

                message.SendAddressedMail(addressedMail, assumedTargetRecipient);
            }

            // This always returns Ok. Failures surface only as exceptions.
            return Result.Ok();
        }

        /// <summary>
        /// Precedence is explicit userId, then recipient.UserId, then the context's
        /// AffectedUserDetails.UserId. Zero or negative counts as absent. For example, userId 0
        /// with recipient.UserId 42 gives 42, and all three at 0 gives null. The parameter shadows
        /// the field.
        /// </summary>
        private int? GetAffectedUserId(MailRecipient recipient, int? affectedUserId, ICoordinatedMailContext _context)
        {
            int? lookupUserId = null;

            // if we're explicitly targeting someone we expect their template here
            if (affectedUserId != null && affectedUserId > 0) {
                lookupUserId = affectedUserId;
            }

            // If we are sending to a recipient who is on the system, it's worth checking if they have template variant
            if (lookupUserId == null)
                lookupUserId = recipient.UserId > 0 ? recipient.UserId : (int?)null;

            // If we're attempting to send to nobody or to the system, lean on user details passed to the context
            if (lookupUserId == null && _context.AffectedUserDetails != null && _context.AffectedUserDetails.UserId != null &&
                _context.AffectedUserDetails.UserId > 0) {
                lookupUserId = _context.AffectedUserDetails.UserId;
            }

            return lookupUserId;
        }
    }
}
