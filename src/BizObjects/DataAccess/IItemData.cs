/*
 * Declares item data access: creating a temporary version for a user id, removing one, and two
 * per-item resets, of requalification and of calendar yearly notification dates.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.DataAccess
{
    [ComVisible(true)]
    public interface IItemData
    {
        Result<Item> CreateTempVersion(Item item, int currentUserId);

        bool RemoveTempVersion(Guid id, int version);

        Result ResetItemRequalification(Guid itemId);

        Result ClearCalendarYearlyNotificationDates(Guid itemId);
    }
}
