/*
 * Sends a data-exchange notice to the affected user described by an IDataExchangeContext. The
 * constructor requires the template name and the context's current and affected users, and takes
 * the mandator from the current user. SendEmail resolves the affected user, picks the org-unit
 * variant or base template, and adds the affected user's email to the message's To list, failing
 * if that is rejected. It then gets the sender and signature from the address generator and strips
 * the first entry block from the body. Placeholders are then filled for the caller's recipient and
 * again per addressed mail before sending.
 */
using log4net;
using System;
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

namespace Veldabex.BizObjects.Mail.Senders
{
    [ComVisible(true)]
    public class DataExchangeMailSender : IMailSender
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DataExchangeMailSender));
        private readonly string _mailTemplateName;
        private readonly Mandator _mailMandator;
        private readonly IDataExchangeContext _context;
        private readonly ItemBooking.IActionExecutingUser _executingUser;
        private readonly MessagePlaceholderCombiner<IDataExchangeContext> _combiner;
        private readonly Guid? _contextId;

        /// <summary>
        /// These are marker strings around an entry block in the template body. The first block's
        /// content and every marker are removed before placeholders are filled.
        /// </summary>
        private static class TagNameKeys
        {
            public static readonly string StartEntry = "[START_ENTRY]";
            public static readonly string EndEntry = "[END_ENTRY]";
        }

        public DataExchangeMailSender(string mailTemplateName, IDataExchangeContext context, IPlaceholderFillerInitialiser<IDataExchangeContext> placeholderFillerInitialiser, Guid? contextId = null)
        {
            if (mailTemplateName == null)
            {
                throw new ArgumentNullException("mailTemplateName");
            }

            // All three cases throw with the same parameter name. Later code reads CurrentUser and
            // AffectedUser with no further null checks.
            if (context == null || context.CurrentUser == null || context.AffectedUser == null)
            {
                throw new ArgumentNullException("context");
            }

            _mailTemplateName = mailTemplateName;
            _context = context;
            // CurrentUser.MandatorId must have a value, or .Value throws
            // InvalidOperationException.
            _mailMandator = BOMandator.GetMandator(context.CurrentUser.MandatorId.Value);
            // This executing-user object is handed to the combiner, which uses it for every
            // message this instance builds.
            _executingUser = new ItemBooking.ActionExecutingUser();
            _combiner = new MessagePlaceholderCombiner<IDataExchangeContext>(context, placeholderFillerInitialiser, _executingUser);
            _contextId = contextId;
        }

        public Result SendEmail(MailRecipient recipient, MailAddress fromAddress = null, int? affectedUserId = null, string alternateViewMIME = null,
            string alternateViewContents = null, IBaseAttachmentGenerator attachmentGenerator = null)
        {
            MailTemplate mailTemplate = null;

            // Set up function delegate to retrieve the resource string relevant to the current mandator for the subject and body
            Func<string, string> mandatorResourceStringRetriever;
            mandatorResourceStringRetriever = res => _mailMandator.ResourceString(recipient.LanguageId, res);
            // The affected user is resolved from the argument, the recipient and then the context;
            // see GetAffectedUserId.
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

            // The context is filled only when empty. Since the context is a field, the value stays
            // for later calls on this instance.
            if (_context.AffectedUserDetails == null && resolvedAffectedUserId.HasValue)
            {
                _context.AffectedUserDetails = new UserBasicDetails { UserId = resolvedAffectedUserId, LanguageId = recipient.LanguageId };
            }

            RefactoredVeldabexMailMessage mailMessage = new RefactoredVeldabexMailMessage(_mailMandator, mailTemplate.CodeKey, recipient.LanguageId, resolvedAffectedUserId);

            // The affected user's address goes on the message's own To list. If
            // AddToMailAddressCollection returns false, SendEmail fails after the template has
            // been loaded but before any mail is sent.
            if (!mailMessage.AddToMailAddressCollection(mailMessage.To, _context.AffectedUser.Email))
            {
                return Result.Fail(string.Format("Affected user {0} does not have valid email address!", _context.AffectedUser.UserId));
            }

            var addressGenerator = MailOUPropsGeneratorFactory.GetMailAddressGenerator(mailTemplate.MailTemplateCategory, mailTemplate.SenderType, mailTemplate.SignatureType);
            OrgUnitMailTemplateProps ouMailProps = addressGenerator.GenerateOrgUnitMailTemplateProps(_mailMandator, _context, resolvedAffectedUserId, recipient.LanguageId);

            // From must be set before the recipient generator is built, because the generator
            // receives mailMessage.From.
            mailMessage.From = ouMailProps.OUMailAddress;
            var personalisedDictionary = new Dictionary<string, string>
            {
                { PlaceHolderKeys.Signature, ouMailProps.OUMailSignature },
            };

            StandardRecipientGenerator standardRecipientGenerator = new StandardRecipientGenerator(
                    mailTemplate, _mailTemplateName, mandatorResourceStringRetriever, _mailMandator, mailMessage.From, resolvedAffectedUserId,
                    null, _context.AffectedUserDetails, null, null);
            List<AddressedMail> addressedMails = standardRecipientGenerator.GenerateAddressedMails();

            //Remove consolidated item metadata from body
            if (mailMessage.Body.IndexOf(TagNameKeys.StartEntry) > -1 && mailMessage.Body.IndexOf(TagNameKeys.EndEntry) > -1)
            {
                // Both markers must be present. The slice runs from the first start marker up to,
                // but not including, the first end marker. Example: "A[START_ENTRY]x[END_ENTRY]B"
                // slices to "[START_ENTRY]x", which becomes "x" once the start marker is dropped.
                // Removing "x" and both markers leaves "AB". If the first end marker comes before
                // the first start marker, the length is negative and Substring throws
                // ArgumentOutOfRangeException.
                string entryInstance = mailMessage.Body.Substring(mailMessage.Body.IndexOf(TagNameKeys.StartEntry),
                   mailMessage.Body.IndexOf(TagNameKeys.EndEntry) - mailMessage.Body.IndexOf(TagNameKeys.StartEntry));
                entryInstance = entryInstance.Replace(TagNameKeys.StartEntry, string.Empty);
                // Replace removes every occurrence of the entry text anywhere in the body, not
                // only the copy between the markers.
                mailMessage.Body = mailMessage.Body.Replace(entryInstance, string.Empty);
                // Every marker is removed, but only the first block's content was taken out. For
                // example, "A[START_ENTRY]x[END_ENTRY]B[START_ENTRY]y[END_ENTRY]" ends as "ABy".
                mailMessage.Body = mailMessage.Body.Replace(TagNameKeys.EndEntry, string.Empty).Replace(TagNameKeys.StartEntry, string.Empty);
            }

            // This pass runs on the trimmed body, for the caller's recipient. The loop repeats it
            // per mail with the signature added.
            _combiner.CombineMessageAndPlaceholders(mailMessage.MessageSubjectTemplate, mailMessage.MessageBodyTemplate, mailMessage.AllTemplatePlaceholders, mailMessage.PlacerholderData, recipient);

            if (attachmentGenerator != null)
            {
                // Attachment IDs come from the trimmed body after the first placeholder pass.
                mailMessage.AttachmentIds = attachmentGenerator.GetAttachmentIDs(mailMessage.Body);
            }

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

                mailMessage.SendAddressedMail(addressedMail, recipientForMessage);
            }

            // Ok is returned however many mails the generator produced, including none.
            return Result.Ok();
        }

        /// <summary>
        /// Takes the first positive id from the argument, the recipient, then the context's
        /// AffectedUserDetails, else null. Example: argument null, recipient 9 and context 3 give
        /// 9, because the recipient is checked before the context.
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
                resolvedAffectedUserId = _context.AffectedUserDetails.UserId.HasValue && _context.AffectedUserDetails.UserId > 0 ? _context.AffectedUserDetails.UserId : (int?)null;
            }

            return resolvedAffectedUserId;
        }
    }
}
