/*
 * Carries an average rating, a rating count and a per-star count table.
 */
using System.Collections.Generic;

namespace Veldabex.Web.UI.ViewModel.DTO
{
    public class RatingInfo
    {
        public decimal? AverageRating { get; set; }

        public int? AmountRatings { get; set; }

        public Dictionary<int,int> RatingBreakdown
        {
            get
            {
                return _ratingBreakdown;
            }
        }
        /// <summary>
        /// Keys 1 to 5 start at 0, so every star level is present even with no ratings. The getter
        /// hands out this same instance, so callers update counts in place.
        /// </summary>
        private readonly Dictionary<int, int> _ratingBreakdown = new Dictionary<int,int> {{1,0},{2,0},{3,0},{4,0},{5,0} };
    }
}
