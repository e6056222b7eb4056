/*
 * Data holder for a topic area: image, contact and localized text ids, a sort order, a tag, a link
 * flag and nullable audit fields.
 */
using System;

namespace Veldabex.Core.DTO
{
	public class TopicArea
	{
		public Guid Id { get; set; }
		/// <summary>
		/// Members here use underscore names such as Mandator_Id, unlike the MandatorId style in
		/// other classes.
		/// </summary>
		public Guid Mandator_Id { get; set; }
		public Guid? Image_File_Id { get; set; }
		public Guid? LocalizedTitle_Id { get; set; }
		public Guid? LocalizedTitleForLearners_Id { get; set; }
		public Guid? LocalizedDescription_Id { get; set; }
		public Guid? Contact_Id { get; set; }
		public int SortOrder { get; set; }
		public DateTime? Created { get; set; }
		public string CreatedBy { get; set; }
		public int? CreatedBy_User_Id { get; set; }
		public DateTime? Modified { get; set; }
		public string ModifiedBy { get; set; }
		public int? ModifiedBy_User_Id { get; set; }
		public DateTime? Deleted { get; set; }
		public string DeletedBy { get; set; }
		public int? DeletedBy_User_Id { get; set; }
		public string Tag { get; set; }
		public bool IsLinkGenerated { get; set; }
	}
}
