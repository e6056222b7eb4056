/*
 * Sends a mail whose subject, body and To/CC lists can be overridden by the caller, while the
 * template still drives the template lookup, sender properties and BCC. SendEmail resolves the
 * affected user and loads the org-unit variant or base template. It swaps in the custom subject
 * and body where given and sets the sender from fromAddress or the address generator. It builds at
 * most one addressed mail from the custom To list, taking CC and BCC from the first standard mail;
 * a custom CC list replaces that CC. Placeholders are filled for the caller's recipient, then per
 * mail with the signature, before sending.
 */
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.MailAddressGenerators;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.Core;
using Veldabex.Core.DTO;
using System;

namespace Veldabex.BizObjects.Mail.Senders
{

    /// <summary>
    /// The combiner is injected rather than built here, and the mandator comes from the context's
    /// own MandatorId.
    /// </summary>
    [ComVisible(true)]
    public class CustomSubjectBodyMailSender : IMailSender
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CustomSubjectBodyMailSender));
        private readonly string _mailTemplateName;
        private readonly ICoordinatedMailContext _context;
        private readonly Mandator _mailMandator;
        private readonly IPlaceholderCombiner _combiner;
        private readonly string _customMailSubject;
        private readonly string _customMailBody;
        private readonly string _toAddresses;
        private readonly string _ccAddresses;
        private readonly Guid? _contextId;

        public CustomSubjectBodyMailSender(string mailTemplateName, ICoordinatedMailContext context, IPlaceholderCombiner combiner, string customMailSubject,
            string customMailBody, string toAddresses, string ccAddresses, Guid? contextId = default(Guid?))
        {
            _mailTemplateName = mailTemplateName;
            _context = context;
            _mailMandator = BOMandator.GetMandator(context.MandatorId);
            _combiner = combiner;
            _customMailSubject = customMailSubject;
            _customMailBody = customMailBody;
            _toAddresses = toAddresses;
            _ccAddresses = ccAddresses;
            _contextId = contextId;
        }

        /// <summary>
        /// No email check is made on the recipient here; actual addressees come only from the To
        /// string given to the constructor.
        /// </summary>
        public Result SendEmail(MailRecipient recipient, MailAddress fromAddress = null, int? affectedUserId = null, string alternateViewMIME = null, string alternateViewContents = null,
            IBaseAttachmentGenerator attachmentGenerator = null)
        {

            MailTemplate mailTemplate = null;

            // Set up function delegate to retrieve the resource string relevant to the current mandator for the subject and body
            Func<string, string> mandatorResourceStringRetriever;
            mandatorResourceStringRetriever = res => _mailMandator.ResourceString(recipient.LanguageId, res);
            // The affected user is resolved from the argument, the recipient and then the context,
            // in that order; see GetAffectedUserId.
            int? resolvedAffectedUserId = GetAffectedUserId(recipient, affectedUserId, _context);

            if (resolvedAffectedUserId.HasValue)
            {
                mailTemplate = BOMailTemplates.GetMailTemplateOUVariantForUser(resolvedAffectedUserId.Value, _mailTemplateName);
                if (mailTemplate == null)
                {
                    log.ErrorFormat("For affected user ID '{0}' and base mail template '{1}' failed when trying retrieve an OU variant template.  This will fall back to the base template but the handling for this template needs to be updated.  See bug 33376.", resolvedAffectedUserId.Value, _mailTemplateName);
                }
            }

            if (mailTemplate == null)
            {
                mailTemplate = BOMailTemplates.GetMailTemplate(_mailMandator.Id, _mailTemplateName);
            }

            // The context is filled only when empty and stays filled for later calls on this
            // instance. It runs before the message is built because the message constructor reads
            // AffectedUserDetails.
            if (_context.AffectedUserDetails == null && resolvedAffectedUserId.HasValue)
            {
                _context.AffectedUserDetails = new UserBasicDetails { UserId = resolvedAffectedUserId, LanguageId = recipient.LanguageId };
            }

            // Executing user, affected user details and item id all come from the context.
            RefactoredVeldabexMailMessage mailMessage = new RefactoredVeldabexMailMessage(_mailMandator, mailTemplate.CodeKey, recipient.LanguageId, _context.ExecutingUserId, _context.AffectedUserDetails, _context.ItemId, false);

            // A null field keeps the template's text. An empty string still replaces it, leaving
            // the subject empty.
            if (_customMailSubject != null)
            {
                mailMessage.Subject = _customMailSubject;
            }

            // Same rule for the body. Attachment IDs further down are read from this replaced body
            // after the placeholder pass.
            if (_customMailBody != null)
            {
                mailMessage.Body = _customMailBody;
            }

            var addressGenerator = MailOUPropsGeneratorFactory.GetMailAddressGenerator(mailTemplate.MailTemplateCategory, mailTemplate.SenderType, mailTemplate.SignatureType);
            OrgUnitMailTemplateProps ouMailProps = addressGenerator.GenerateOrgUnitMailTemplateProps(_mailMandator, _context, resolvedAffectedUserId, recipient.LanguageId);

            // A caller-supplied fromAddress wins over the org unit's address. The chosen value is
            // also what the recipient generator receives.
            mailMessage.From = fromAddress ?? ouMailProps.OUMailAddress;
            var personalisedDictionary = new Dictionary<string, string>
            {
                { PlaceHolderKeys.Signature, ouMailProps.OUMailSignature },
            };

            StandardRecipientGenerator standardRecipientGenerator = new StandardRecipientGenerator(
                    mailTemplate, _mailTemplateName, mandatorResourceStringRetriever, _mailMandator, mailMessage.From, resolvedAffectedUserId, _context.ItemId,
                    _context.AffectedUserDetails, null, null);
            // Only the first standard addressed mail is used, and only as a source of CC and BCC.
            // If there is none, the custom mail goes out without them.
            AddressedMail standardAddressedMail = standardRecipientGenerator.GenerateAddressedMails().FirstOrDefault();

            List<AddressedMail> addressedMails = new List<AddressedMail>();
            // When no To string is given, addressedMails stays empty, nothing is sent, and
            // Result.Ok is still returned.
            if (!string.IsNullOrEmpty(_toAddresses))
            {
                AddressedMail addressedMail = new AddressedMail();
                // Semicolons become commas and the whole list is added as one string; for example
                // "first;second" becomes "first,second".
                addressedMail.To.Add(String.Join(",", _toAddresses.Split(';')));

                if (standardAddressedMail != null)
                {
                    addressedMail.CC = standardAddressedMail.CC;
                    addressedMail.Bcc = standardAddressedMail.Bcc;
                }

                addressedMails.Add(addressedMail);
            }

            // The custom CC list replaces the template's CC on each mail rather than adding to it.
            // The loop covers at most the single mail built above, so a CC string without a To
            // string has no effect.
            if (!string.IsNullOrEmpty(_ccAddresses))
            {
                string additionalCCs = String.Join(",", _ccAddresses.Split(';'));

                foreach (AddressedMail addressedMail in addressedMails)
                {
                    addressedMail.CC.Clear();
                    addressedMail.CC.Add(additionalCCs);
                }
            }

            // This first pass uses the caller's recipient. The loop repeats it per mail with the
            // signature added.
            _combiner.CombineMessageAndPlaceholders(mailMessage.MessageSubjectTemplate, mailMessage.MessageBodyTemplate, mailMessage.AllTemplatePlaceholders, mailMessage.PlacerholderData, recipient);

            if (_contextId.HasValue)
            {
                mailMessage.ContextID = _contextId;
            }

            if (_context.DateToSend.HasValue)
            {
                mailMessage.DateToSend = _context.DateToSend.Value;
            }

            mailMessage.AlternateViewMIME = alternateViewMIME;
            mailMessage.AlternateViewContents = alternateViewContents;

            if (attachmentGenerator != null)
            {
                // Runs after the custom body and first placeholder pass, so attachments follow the
                // final body text.
                mailMessage.AttachmentIds = attachmentGenerator.GetAttachmentIDs(mailMessage.Body);
            }

            foreach (AddressedMail addressedMail in addressedMails)
            {
                MailRecipient recipientForMessage = recipient;
                // Only a mail with exactly one To address found in RecipientDetails is
                // personalised for that address. Otherwise the caller's recipient is used.
                if (addressedMail.To != null && addressedMail.To.Count == 1 && addressedMail.RecipientDetails.ContainsKey(addressedMail.To[0].Address))
                {
                    recipientForMessage = addressedMail.RecipientDetails[addressedMail.To[0].Address];
                }

                _combiner.CombineMessageAndPersonalisedPlaceholders(mailMessage.MessageSubjectTemplate, mailMessage.MessageBodyTemplate, mailMessage.AllTemplatePlaceholders,
                    mailMessage.PlacerholderData, recipientForMessage, personalisedDictionary);

                // Each mail is sent with its own recipient details.
                mailMessage.SendAddressedMail(addressedMail, recipientForMessage);
            }

            return Result.Ok();
        }

        /// <summary>
        /// Takes the first positive id from the argument, the recipient, then the context's
        /// AffectedUserDetails, else null. Example: argument -1, recipient 0 and context 15 give
        /// 15.
        /// </summary>
        private int? GetAffectedUserId(MailRecipient recipient, int? affectedUserId, ICoordinatedMailContext _context)
        {
            int? resolvedAffectedUserId = null;
            if (affectedUserId.HasValue && affectedUserId.Value > 0)
            {
                resolvedAffectedUserId = affectedUserId;
            }

            if (!resolvedAffectedUserId.HasValue)
            {
                resolvedAffectedUserId = recipient.UserId <= 0 ? (int?)null : recipient.UserId;
            }

            if (!resolvedAffectedUserId.HasValue && (_context.AffectedUserDetails != null && _context.AffectedUserDetails.UserId.HasValue))
            {
                resolvedAffectedUserId = _context.AffectedUserDetails.UserId.HasValue && _context.AffectedUserDetails.UserId > 0 ? _context.AffectedUserDetails.UserId : (int?) null;
            }

            return resolvedAffectedUserId;
        }
    }
}
