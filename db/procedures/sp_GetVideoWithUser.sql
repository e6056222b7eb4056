-- sp_GetVideoWithUser @id, @userId, @ignoreItemRightCheck, @version, @currentStatusPercentage (out): the video (its current row, or with @version the item's version the latest one not above it) and its platform type (from the column Id on); without @ignoreItemRightCheck only a video of the user's mandator that is not deleted; @currentStatusPercentage: how much of it the user watched (0 to 100)
SELECT v.id AS [@video_id], v.version AS [@video_version], v.durationSeconds AS [@durationSeconds]
FROM tblVideos v
JOIN vItemsCurrent i ON i.id = v.id
WHERE v.id = @id
  AND (@version IS NULL OR v.version <= @version)
  AND (@ignoreItemRightCheck = 1 OR (i.deleted IS NULL AND i.mandator_id = (SELECT mandator_id FROM v_Users WHERE intUserCn = @userId)))
ORDER BY v.version;
SELECT CAST(CASE WHEN ifnull(@durationSeconds, 0) = 0 THEN 0
            ELSE min(100.0, ifnull((SELECT SUM(s.lastPosition - s.startPosition) FROM tblVideoPlaybackSegments s WHERE s.video_id = @video_id AND s.user_id = @userId), 0) * 100.0 / @durationSeconds) END AS float) AS [@currentStatusPercentage]
WHERE @video_id IS NOT NULL;
SELECT v.id, v.version, v.embeddingCode, v.thresholdPercent, v.durationSeconds, v.learningObjective, v.customPropertiesJson,
       p.id AS Id, p.isEmbeddedSource, p.name
FROM tblVideos v
JOIN tblVideoPlatformTypes p ON p.id = v.platformType
WHERE v.id = @video_id AND v.version = @video_version;
