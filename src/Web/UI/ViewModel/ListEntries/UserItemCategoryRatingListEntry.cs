/*
 * One rating category row for a user: the category's texts, the user's rating and comment, a
 * deletion time and aggregate rating figures.
 */
using System;
using Veldabex.Core.DTO;

namespace Veldabex.Web.UI.ViewModel.ListEntries
{
    public class UserItemCategoryRatingListEntry
    {
        public UserItemCategoryRatingListEntry()
        {
            // Commenting is allowed by default, and callers must clear it explicitly.
            this.CanComment = true;
        }

        public Guid CategoryId { get; set; }
        public string Comment { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Rating { get; set; }
        public DateTime? Deleted { get; set; }
        public bool CanComment { get; set; }
        public AggregateRatingInfo RatingInfo { get; set; }

        public string CategoryClientId
        {
            get
            {
                // The "N" format gives 32 hex digits with no hyphens or braces, so the id can be
                // used as a client-side identifier.
                return this.CategoryId.ToString("N");
            }
        }

        public bool IsDeleted
        {
            get
            {
                // True as soon as any Deleted timestamp is present, whatever its value.
                return this.Deleted.HasValue;
            }
        }
    }
}
