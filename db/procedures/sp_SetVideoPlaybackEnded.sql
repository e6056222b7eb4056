-- sp_SetVideoPlaybackEnded @UserId, @VideoId, @PositionSeconds, @SegmentId, @eventDate, @endedByUserId, @changeReason: the playback of the segment ends at the position; when the user has watched the video's threshold the status becomes "passed" (2). Return 1: no such open segment.
UPDATE tblVideoPlaybackSegments
SET lastPosition = CASE WHEN @PositionSeconds >= lastPosition THEN @PositionSeconds ELSE lastPosition END,
    ended = ifnull(@eventDate, getdate()), endedBy_user_id = ifnull(@endedByUserId, @UserId), changeReason = ifnull(@changeReason, changeReason)
WHERE id = @SegmentId AND user_id = @UserId AND video_id = @VideoId AND ended IS NULL;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, score, startDate, session_id, createdReason_id)
SELECT newid(), @UserId, @VideoId, 2, 100, ifnull(@eventDate, getdate()), @SegmentId, @changeReason
FROM tblVideos v
WHERE @RETURN_VALUE = 0 AND v.id = @VideoId AND v.durationSeconds > 0
  AND v.version = (SELECT MAX(x.version) FROM tblVideos x WHERE x.id = v.id)
  AND (SELECT SUM(s.lastPosition - s.startPosition) FROM tblVideoPlaybackSegments s WHERE s.video_id = v.id AND s.user_id = @UserId) * 100.0 / v.durationSeconds >= v.thresholdPercent
  AND NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory h WHERE h.user_id = @UserId AND h.item_id = @VideoId AND h.status = 2);
