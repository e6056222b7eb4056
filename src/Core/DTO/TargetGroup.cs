/*
 * Data holder for a target group: its ids, owner, titles and description, display flags, global
 * right, audit fields and versions.
 */
using System;
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class TargetGroup
    {
        /// <summary>
        /// Id is a nullable int while VersioningId is a separate nullable Guid, so the group can
        /// carry either, both or neither.
        /// </summary>
        public int? Id { get; set; }
        public Guid? VersioningId { get; set; }
        public Guid MandatorId { get; set; }
        public int UserId { get; set; }
        public string Title { get; set; }
        public string TitleForLearnersAdmin { get; set; }
        public string Description { get; set; }
        public Boolean VisibleOnStartPage { get; set; }
        public Boolean  NoTestExpirationAlert { get; set; }
        public int OwnerId { get; set; }
        public Right RightGlobal { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? Created { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? Modified { get; set; }
        /// <summary>
        /// Version and MainVersion are separate numbers and nothing here keeps them in step.
        /// </summary>
        public int Version { get; set; }
        public int MainVersion { get; set; }
    }
}
