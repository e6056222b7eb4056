/*
 * Pairs a rating category's id, title and description with its aggregated rating values.
 */
using Veldabex.Core.DTO;
using System;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ItemRatingCategoryData
    {
        public Guid CategoryId { get; set; }
        public string CategoryTitle { get; set; }
        public string CategoryDescription { get; set; }
        public AggregateRatingInfo RatingInfo { get; set; }
    }
}
