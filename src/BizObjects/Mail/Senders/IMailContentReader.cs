using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Senders
{
    [ComVisible(true)]
    public interface IMailContentReader
    {
        string GetMailMessageBody(MailRecipient recipient);
    }
}
