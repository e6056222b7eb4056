/*
 * Mail context for an item rating: the item's name and type, its rating categories, the overall
 * stars and a rating link, all as strings.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IUserRatingContext : ICoordinatedMailContext
    {
        string UserItemRatingCategories { get; }

        string ItemName { get; }

        string ItemType { get; }

        string OverallRatingStars { get; }

        string ItemRatingLink { get; }
    }
}
