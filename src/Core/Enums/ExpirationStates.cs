using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Enumerates the expiration state of an item in the user's tree.
    /// </summary>
    public enum ExpirationStates
    {
        /// <summary>
        /// All is -1, so the default value 0 is StillValid.
        /// </summary>
        [Description("-")]
        All = -1,

        [Description(ResourceWrapper.ResourceValueUserItemStatusGreen)]
        StillValid = 0,

        [Description(ResourceWrapper.ResourceValueUserItemStatusOrange)]
        LastNotification = 1,

        [Description(ResourceWrapper.ResourceValueUserItemStatusRed)]
        Expired = 2,

        /// <summary>
        /// This is the only state without a Description attribute.
        /// </summary>
        NoneExpiring = 3
    }
}
