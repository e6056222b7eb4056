/*
 * Builds an IMailSender from a mail template name and a context of type T.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface IMailSenderFactory<T>
    {
        IMailSender GetMailSender(string mailTemplateName, T context);
    }
}
