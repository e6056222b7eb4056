using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Enumeration of all result states of the user authentification Web method (UserAuthenticate.asmx).
    /// </summary>
    public enum AuthenticateStates
    {
        /// <summary>
        /// Access granted.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateOk)]
        OK = 0,

        /// <summary>
        /// User not authenticated.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateUserNotAuthenticated)]
        USER_NOT_AUTHENTICATED = 1,

        /// <summary>
        /// Data not found.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateDataNotFound)]
        DATA_NOT_FOUND = 2,

        /// <summary>
        /// The specified mandator is unknown.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateUnknownMandator)]
        UNKNOWN_MANDATOR = 3,

        /// <summary>
        /// This error state normally signalizes an internal BizObjects error.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateApplicationError)]
        APPLICATION_ERROR = 4,

        /// <summary>
        /// The user has no permission.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateNopermission)]
        NO_PERMISSION = 5,

        /// <summary>
        /// Manual trigger by admin to block the user manually.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStateUserBlocked)]
        USER_BLOCKED = 6,

        /// <summary>
        /// The user does not exist.
        /// </summary>
        USER_NOT_EXISTS = 7,
        /// <summary>
        /// NOT_CONFIGURED and USER_RESIGNED have neither a summary nor a Description attribute, so
        /// a description lookup finds none for them.
        /// </summary>
        NOT_CONFIGURED = 8,
        USER_RESIGNED = 9,

        /// <summary>
        /// Automatically triggered by the portal system. User will be directed to reset his/her password.
        /// </summary>
        PASSWORD_EXPIRED = 10,
        /// <summary>
        /// Like USER_NOT_EXISTS and PASSWORD_EXPIRED, this state has no Description attribute.
        /// </summary>
        PASSWORD_NO_LONGER_VALID = 11,
        /// <summary>
        /// After USER_BLOCKED, this is the only state with a Description. Values are explicit and
        /// must stay stable as web method results.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAccessModeRequestStatePasswordMustBeChanged)]
        PASSWORD_MUST_BE_CHANGED = 12
    }
}
