/*
 * Summarises one rating category: its id, title and description, whether comments exist, and its
 * aggregated rating figures.
 */
using System;

namespace Veldabex.Core.DTO
{
    // Overview of ItemRatingCategory
    public class ItemRatingCategoryOverview
    {
        public Guid CategoryId { get; set; }
        public string CategoryTitle { get; set; }
        public string CategoryDescription { get; set; }
        public bool HasComments { get; set; }
        public AggregateRatingInfo RatingInfo { get; set; }
    }
}
