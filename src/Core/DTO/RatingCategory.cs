/*
 * Data holder for a rating category: localized title, learner title and description ids, a comment
 * option, a sort order and nullable audit fields.
 */
using System;


namespace Veldabex.Core.DTO
{
	public class RatingCategory
	{
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		/// <summary>
		/// The texts are held only as nullable ids, so a category can exist without any of them.
		/// </summary>
		public Guid? LocalizedTitleId { get; set; }
		public Guid? LocalizedTitleForLearnersId { get; set; }
		public Guid? LocalizedDescriptionId { get; set; }
		public bool IsCommentPossible { get; set; }
		public int SortOrder { get; set; }
		public DateTime? Created { get; set; }
		public string CreatedBy { get; set; }
		public int? CreatedByUserId { get; set; }
		public DateTime? Modified { get; set; }
		public string ModifiedBy { get; set; }
		public int? ModifiedByUserId { get; set; }
		public DateTime? Deleted { get; set; }
		public string DeletedBy { get; set; }
		public int? DeletedByUserId { get; set; }
	}
}
