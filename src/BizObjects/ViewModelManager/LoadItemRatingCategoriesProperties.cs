/*
 * Loads an item's rating category overviews in one language and stores them only when the lookup
 * succeeds.
 */
using System;
using System.Runtime.InteropServices;
using static Veldabex.Web.UI.ViewModel.Tabs.ItemRatingCategoriesTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadItemRatingCategoriesProperties
    {
        public static void Load(Guid id, int languageId, Properties props, bool isMultiMandator = false)
        {
            var boRating = new BORating();
            // isMultiMandator is passed through as includeTrainingUsersFromAllMandators.
            var ratingCategories = boRating.GetItemRatingCategories(id, languageId, includeTrainingUsersFromAllMandators: isMultiMandator);
            // A failed result leaves the property unchanged.
            if (ratingCategories.Success)
            {
                props.ItemRatingCategoryOverviews = ratingCategories.Value;
            }
        }
    }
}
