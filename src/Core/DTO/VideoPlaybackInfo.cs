/*
 * Records a user's playback position in a video, with an optional segment id and position in
 * seconds.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class VideoPlaybackInfo
    {
        public int UserId { get; set; }
        public Guid VideoId { get; set; }
        public Guid? SegmentId { get; set; }
        public int? PositionSeconds { get; set; }
    }
}
