using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Models the authorization level.
    /// </summary>
    public enum AuthorizationLevel
    {
        /// <summary>
        /// Specific organization unit.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAuthorizationLevelOrganiationalUnit)]
        OrganisationalUnit,

        /// <summary>
        /// All organization records/items.
        /// </summary>
        [Description(ResourceWrapper.ResourceValueAuthorizationLevelGlobal)]
        Global
    }
}
