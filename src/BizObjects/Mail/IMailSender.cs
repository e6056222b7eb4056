/*
 * Sends a mail to one recipient and reports the outcome as a Result. The sender address, user id,
 * alternate view (MIME type plus contents) and attachment generator are optional and default to
 * null.
 */
using System.Net.Mail;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.Core;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface IMailSender
    {
        Result SendEmail(MailRecipient recipient, MailAddress fromAddress = null, int? userId = null, string alternateViewMIME = null,
            string alternateViewContents = null, IBaseAttachmentGenerator attachmentGenerator = null);
    }
}
