/*
 * Data holder for a message, with type and dependency ids, an optional validity window, audit
 * fields and an optional photo file.
 */
using System;

namespace Veldabex.Core.DTO
{
	public class Message
	{
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		public int MessageTypeId { get; set; }
		public int DependencyTypeId { get; set; }
		/// <summary>
		/// Both bounds are nullable, so either one may be absent.
		/// </summary>
		public DateTime? ValidFrom { get; set; }
		public DateTime? ValidTo { get; set; }
		public DateTime Created { get; set; }
		public string CreatedBy { get; set; }
		public int CreatedByUserId { get; set; }
		public DateTime Modified { get; set; }
		public string ModifiedBy { get; set; }
		public int ModifiedByUserId { get; set; }
		public Guid? FotoFileId { get; set; }
		/// <summary>
		/// The title, body and headline are held only as nullable ids, not as text, so the strings
		/// must be resolved elsewhere.
		/// </summary>
		public Guid? LocalizedTitleId { get; set; }
		public Guid? LocalizedBodyId { get; set; }
		public Guid? LocalizedHeadlineId { get; set; }
	}
}
