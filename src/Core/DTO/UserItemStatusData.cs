/*
 * Snapshot of one user's status on one item: progress state, date range, session and item version,
 * override dates, percentage, creation reason and creator.
 */
using Veldabex.Core.Enums;
using System;

namespace Veldabex.Core.DTO
{
    public class UserItemStatusData
    {
        public Guid StatusId { get; set; }
        public int UserId { get; set; } 
        public Guid ItemId { get; set; }
        public ProgressState Status { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; } 
        public Guid? SessionId { get; set; }
        public int? ItemVersion { get; set; }
        /// <summary>
        /// Both override dates are nullable and separate, so either one can be set without the
        /// other.
        /// </summary>
        public DateTime? OverrideDate { get; set; } 
        public DateTime? VoluntaryOverrideDate { get; set; }
        public decimal? Percentage { get; set; }
        public StatusChangeReasons CreatedReason { get; set; }
        public DateTime Created { get; set; }
        public int CreatedByUserId { get; set; }
    }
}
