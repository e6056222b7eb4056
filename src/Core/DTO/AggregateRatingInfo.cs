using System.Collections.Generic;

namespace Veldabex.Core.DTO
{
    public class AggregateRatingInfo
    {
        // The sum of all the avarage score of a Overview (CHILD)_item / The nr of CHILD_items
        public decimal? AverageRating { get; set; }
        public int? TotalRatings { get; set; }

        // Key1: Average Score (1 = 1, 2 = 2...), Value: how many times that the average score has occurred
        private readonly Dictionary<int, int> _ratingBreakdown = new Dictionary<int, int> { { 1, 0 }, { 2, 0 }, { 3, 0 }, { 4, 0 }, { 5, 0 } };

        /// <summary>
        /// Returns the same dictionary on every read, so callers update counts in place; keys 1 to
        /// 5 start at zero.
        /// </summary>
        public Dictionary<int, int> RatingBreakdown => _ratingBreakdown;
    }
}
