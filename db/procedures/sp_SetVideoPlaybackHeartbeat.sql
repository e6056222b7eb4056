-- sp_SetVideoPlaybackHeartbeat @UserId, @VideoId, @SegmentId, @PositionSeconds, @VideoHeartbeatSeconds: the player of the segment is at the position; only what can have been watched since the last heartbeat counts (at most two heartbeat intervals, no skipping ahead). Return 1: no such open segment.
UPDATE tblVideoPlaybackSegments
SET lastPosition = CASE WHEN @PositionSeconds >= lastPosition AND @PositionSeconds - lastPosition <= 2 * ifnull(@VideoHeartbeatSeconds, 30) THEN @PositionSeconds ELSE lastPosition END,
    lastHeartbeat = getdate()
WHERE id = @SegmentId AND user_id = @UserId AND video_id = @VideoId AND ended IS NULL;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
