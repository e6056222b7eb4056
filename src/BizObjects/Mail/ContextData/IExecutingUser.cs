/*
 * Extends IUser with a full name and a phone number.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IExecutingUser : IUser
    {
        string FullName { get; }

        string Phone { get; }
    }
}
