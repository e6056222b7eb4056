/*
 * Adds the affected user, a module with its id, item availability dates as strings and a status
 * list of module items.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IModuleNotificationContext : ICoordinatedMailContext
    {
        IAffectedUser AffectedUser { get; }

        string ItemAvailableFrom { get; }

        string ItemAvailableTo { get; }

        string Module { get; }

        string ModuleItemsStatusList { get; }

        Guid ModuleId { get; }
    }
}
