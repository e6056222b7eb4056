/*
 * Plain data holder for one document record: its identifiers, folder name and Href, weight and
 * version, who imported it and when, and its read-confirmation and mail settings, with no logic.
 */
using System;

namespace Veldabex.Core.DTO
{
	/// <summary>
	/// Document
	/// </summary>
    public class Document
    {
		public Guid Id { get; set; }
		public Guid MandatorId { get; set; }
		public string FolderName { get; set; }
		public string Href { get; set; }
		public int Weight { get; set; }
		public int Version { get; set; }
		public DateTime ImportedDate { get; set; }
		public int ImportedByUserId { get; set; }
		public bool ReadConfirmation { get; set; }
		public string EmailAddresses { get; set; }
        public bool SendReadConfirmationMail { get; set; }
    }
}
