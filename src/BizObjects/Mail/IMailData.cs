/*
 * Looks up the mail recipients for a sequence of user ids and returns them as a list.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface IMailData
    {
        List<MailRecipient> GetMailRecipientsForUserIds(IEnumerable<int> userIds);
    }
}
