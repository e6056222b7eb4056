/*
 * Adds a self-registering user's name, key, address, login link and stated reason to the mail
 * context.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ISelfRegistrationContext : ICoordinatedMailContext
    {
        string UserFirstName { get; }

        string UserLastName { get; }

        string UserKey { get; }

        string LoginLink { get; }

        IAddress UserAddress { get; }

        string RegistrationReason { get; }
    }
}
