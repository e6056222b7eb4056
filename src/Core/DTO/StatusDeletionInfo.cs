/*
 * Collects the details about a status that is being deleted: the status, item, user and session
 * ids, the item type, optional certificate and education time ids, and the date range.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class StatusDeletionInfo
    {
        public Guid StatusId { get; set; }
        public Guid ItemId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public int? ArchivedUserId { get; set; }
        public Enums.ItemType ItemType { get; set; }
        public bool IsExternal { get; set; }
        public Guid? CertificateId { get; set; }
        public Guid? EducationTimeId { get; set; }
        public Guid SessionId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// A nullable bool, so null is a third state besides true and false.
        /// </summary>
        public bool? IsLatestStatusForSession { get; set; }
    }
}
