-- sp_SetVideoPlaybackStarted @UserId, @VideoId, @PositionSeconds, @eventDate, @startedByUserId, @changeReason, @SegmentId (out): a playback of the user starts at the position (a new segment); the user's status in the video becomes "in progress" unless there is one
SELECT newid() AS [@SegmentId];
INSERT INTO tblVideoPlaybackSegments (id, user_id, video_id, startPosition, lastPosition, started, lastHeartbeat, startedBy_user_id, changeReason)
VALUES (@SegmentId, @UserId, @VideoId, ifnull(@PositionSeconds, 0), ifnull(@PositionSeconds, 0), ifnull(@eventDate, getdate()), ifnull(@eventDate, getdate()), ifnull(@startedByUserId, @UserId), @changeReason);
INSERT INTO tblStatusUserItemHistory (id, user_id, item_id, status, startDate, session_id, createdReason_id)
SELECT newid(), @UserId, @VideoId, 1, ifnull(@eventDate, getdate()), @SegmentId, @changeReason
WHERE NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory WHERE user_id = @UserId AND item_id = @VideoId);
