/*
 * Loads the user's per-category ratings for an item in one language, optionally scoped by
 * mandator, and stores them on the tab only when the lookup succeeds.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Ratings;
using static Veldabex.Web.UI.ViewModel.Tabs.ItemCategoryRatingsTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadItemCategoryRatingsProperties
    {
        public static void Load(Guid id, int userId, int languageId, Properties props, Guid? mandatorId = null)
        {
            var userRatings = new UserRatings(userId);
            var ratings = userRatings.GetUserItemCategoriesRating(id, languageId, mandatorId);
            // On failure the ratings property is left as it was.
            if (ratings.Success)
            {
                props.ItemCategoryRatings = ratings.Value;
            }
        }
    }
}
