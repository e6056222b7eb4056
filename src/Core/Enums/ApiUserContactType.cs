using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Possible contact types
    /// </summary>
    public enum ApiUserContactType
    {
        /// <summary>
        /// Business contact type
        /// </summary>
        [Description(ResourceWrapper.ResourceValueApiUserContactTypeBusiness)]
        Business = 1,

        /// <summary>
        /// Personal contact type
        /// </summary>
        [Description(ResourceWrapper.ResourceValueApiUserContactTypePersonal)]
        Personal,
    }
}
