/*
 * Takes one QueueMail to enqueue; nothing is returned to the caller.
 */
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface IMailEnqueuer
    {
        void EnqueueMail(QueueMail mail);
    }
}
