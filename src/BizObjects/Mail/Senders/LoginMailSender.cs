using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.MailAddressGenerators;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.Senders
{
  /// <summary>
  /// Sends a login mail to the context's affected user, preferring an org-unit template variant
  /// when a user ID can be resolved.
  /// </summary>
  [ComVisible(true)]
  public class LoginMailSender : IMailSender 
  {
    private readonly string _mailTemplateName;
    private readonly Mandator _mailMandator;
    private readonly ILoginData _context;
    private readonly IActionExecutingUser _executingUser;
    private readonly MessagePlaceholderCombiner<ILoginData> _combiner;
    private readonly Guid? _contextId;

    private static readonly ILog log = LogManager.GetLogger(typeof(LoginMailSender));

    public LoginMailSender(string mailTemplateName, ILoginData context, IPlaceholderFillerInitialiser<ILoginData> placeholderFillerInitialiser, Guid? contextId = null)
    {
      if (mailTemplateName == null)
      {
        throw new ArgumentNullException("mailTemplateName");
      }
      // Don't have a good template to send this before we know if there's a user, so check for that
      if (context == null || context.AffectedUser == null)
      {
        throw new ArgumentNullException("context");
      }

      _mailTemplateName = mailTemplateName;
      _context = context;
      // The mandator is resolved once here and used for templates and resource strings on every
      // send.
      _mailMandator = BOMandator.GetMandator(context.MandatorId);
      _executingUser = new ActionExecutingUser();
      _combiner = new MessagePlaceholderCombiner<ILoginData>(context, placeholderFillerInitialiser, _executingUser);
      _contextId = contextId;

    }

    public Result SendEmail(MailRecipient recipient,
      MailAddress fromAddress = null,
      int? affectedUserId = null,
      string alternateViewMIME = null,
      string alternateViewContents = null,
      IBaseAttachmentGenerator attachmentGenerator = null)
    {
      MailTemplate mailTemplate = null;

      // set up for complying with BOM functions
      var ResourceStringDelegate = new Func<string, string>(res => _mailMandator.ResourceString(recipient.LanguageId, res));

      // Order: explicit affectedUserId, then recipient.UserId, then the context's
      // AffectedUserDetails; zero or negative IDs are skipped at each step.
      int? orgUnitUserId = GetAffectedUserId(recipient, affectedUserId, _context);

      if (orgUnitUserId != null)
      {
        // A null result falls through to the base template lookup below.
        mailTemplate = BOMailTemplates.GetMailTemplateOUVariantForUser(orgUnitUserId.Value, _mailTemplateName);

        // This should not happen, but will still fall back to the base template here if it does happen.
        if (mailTemplate == null)
        {
          log.ErrorFormat("For affected user ID '{0}' and base mail template '{1}' failed when trying retrieve an OU variant template.  This will fall back to the base template but the handling for this template needs to be updated.  See bug 33376.", orgUnitUserId.Value, _mailTemplateName);
        }
      }

      // now use BOM call to fill the template
      if (mailTemplate == null)
      {
        // Base template by mandator and name; a null result throws at mailTemplate.CodeKey below.
        mailTemplate = BOMailTemplates.GetMailTemplate(_mailMandator.Id, _mailTemplateName);
      }

      // Writes AffectedUserDetails onto the context itself, so it persists for later sends; must
      // run before the recipient generator reads it.
      if (_context.AffectedUserDetails == null && orgUnitUserId != null)
      {
        _context.AffectedUserDetails = new UserBasicDetails()
        {
          UserId = orgUnitUserId,
          LanguageId = recipient.LanguageId
        };
      } 

      // The message is built for the resolved ID, which may be null.
      RefactoredVeldabexMailMessage vm = new RefactoredVeldabexMailMessage(_mailMandator, mailTemplate.CodeKey, recipient.LanguageId, orgUnitUserId);

      OrgUnitMailTemplateProps props = MailOUPropsGeneratorFactory
                    .GetMailAddressGenerator(mailTemplate.MailTemplateCategory,
                    mailTemplate.SenderType,
                    mailTemplate.SignatureType)
              .GenerateOrgUnitMailTemplateProps(_mailMandator, _context, orgUnitUserId, recipient.LanguageId);

      // Address and signature come from the generator chosen by the template's category, sender
      // type and signature type.
      vm.From = props.OUMailAddress;

      Dictionary<string, string> personalisedAdditionalPlaceholderValues = new Dictionary<string, string>();

      // Signature goes in the personalised set, so it is applied per mail in the loop.
      personalisedAdditionalPlaceholderValues.Add(PlaceHolderKeys.Signature, props.OUMailSignature);

      StandardRecipientGenerator recipientGenerator =
        new StandardRecipientGenerator(mailTemplate,
                        _mailTemplateName,
                        ResourceStringDelegate,
                        _mailMandator,
                        vm.From,
                        orgUnitUserId,
                        null,
                        _context.AffectedUserDetails,
                        null,
                        null);

      // Reason for repeating recipientGenerator (rather than coordinated mails): 
      // ideally coordinated mails with these placeholders would do the job, 
      // but there are currently far too many other temp init and use of stuff that we're not getting rid of to move it all in there 
      // and it was also sending blank mails.

      recipientGenerator.SetAffectedUserAsSoleMailRecipient(_context.AffectedUser.UserId);
      // SetAffectedUserAsSoleMailRecipient must precede this call so only the affected user's
      // mails are generated.
      List<AddressedMail> mails = recipientGenerator.GenerateAddressedMails();
      // Shared placeholders are combined once for the parent recipient; personalised ones per mail
      // below.
      _combiner.CombineMessageAndPlaceholders(vm.MessageSubjectTemplate, vm.MessageBodyTemplate,
                                              vm.AllTemplatePlaceholders, vm.PlacerholderData, recipient);

      if (attachmentGenerator != null)
      {
        // Attachment IDs are read from the body after the shared combine step.
        vm.AttachmentIds = attachmentGenerator.GetAttachmentIDs(vm.Body);
      }

      if (_contextId.HasValue)
      {
        vm.ContextID = _contextId;
      }

      // Without a context date the message keeps its default send date.
      if (_context.DateToSend.HasValue)
      {
        vm.DateToSend = _context.DateToSend.Value;
      }

      vm.AlternateViewMIME = alternateViewMIME;
      vm.AlternateViewContents = alternateViewContents;

      foreach (AddressedMail mail in mails)
      {
        var subMailRecipient = recipient; // default from the parent

        // Does this sub mail recipient contain our current recipient? if so - good let's use it, 
        // if not we're using the parent's recipient specification that's been passed in, but should have the same GUID as the recipient at this stage.
        if (mail.To != null && mail.To.Count == 1 && mail.RecipientDetails.ContainsKey(mail.To[0].Address))
        {
          subMailRecipient = mail.RecipientDetails[mail.To[0].Address];
        }

        // Personalised placeholders, including Signature, are combined again for each mail before
        // it is sent.
        _combiner.CombineMessageAndPersonalisedPlaceholders(
          vm.MessageSubjectTemplate,
          vm.MessageBodyTemplate,
          vm.AllTemplatePlaceholders,
          vm.PlacerholderData,
          subMailRecipient,
          personalisedAdditionalPlaceholderValues);

        vm.SendAddressedMail(mail, subMailRecipient);
      }

      // The only return is Ok; failures surface as exceptions.
      return Result.Ok();
    }

    /// <summary>
    /// The _context parameter shadows the field of the same name.
    /// </summary>
    private int? GetAffectedUserId(MailRecipient recipient, int? affectedUserId, ICoordinatedMailContext _context)
    {
      int? orgUnitUserId = null;

      // A non-positive explicit ID counts as absent, e.g. affectedUserId 0 falls through to
      // recipient.UserId.
      if (affectedUserId.HasValue && affectedUserId.Value > 0)
      {
        orgUnitUserId = affectedUserId;
      }

      if (orgUnitUserId == null)
      {
        orgUnitUserId = recipient.UserId <= 0 ? (int?)null : recipient.UserId;
      }
      if (orgUnitUserId == null)
      {
        if (_context.AffectedUserDetails != null && _context.AffectedUserDetails.UserId.HasValue)
        {
          // A stored UserId of 0 or less also yields null, so the result is either positive or
          // null.
          orgUnitUserId = _context.AffectedUserDetails.UserId > 0 ? _context.AffectedUserDetails.UserId : (int?)null;
        }
      }

      return orgUnitUserId;
    }

  }
} // END namespace Veldabex.BizObjects.Mail.Senders
