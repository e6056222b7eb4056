/*
 * Supplies additional mail headers for a message, returned as a single string.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface IMessageHeaderDecorator
    {
        string GetAdditionalMailHeaders();
    }
}
