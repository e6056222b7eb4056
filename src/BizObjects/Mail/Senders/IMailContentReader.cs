using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.Senders
{
    /// <summary>
    /// A mail sender whose mail contents can be read.
    /// </summary>
    [ComVisible(true)]
    public interface IMailContentReader
    {
    }
}
