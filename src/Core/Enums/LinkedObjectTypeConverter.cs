/*
 * Adds an extension that converts a LinkedObjectType to an ItemType through
 * CommonHelper.TryParseEnum, starting from ItemType.Unknown.
 */
using WELRODOR.Utils;

namespace Veldabex.Core.Enums
{
    public static class LinkedObjectTypeConverter
    {
        public static ItemType GetItemType(this LinkedObjectType linkedObjectType)
        {
            var itemType = ItemType.Unknown;
            CommonHelper.TryParseEnum(linkedObjectType, out itemType);
            return itemType;
        }
    }
}
