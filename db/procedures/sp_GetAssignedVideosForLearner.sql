-- sp_GetAssignedVideosForLearner @learnerUserId: the videos the learner has (vUserItems; not deleted, available for
-- learners), newest first: their texts, image, current video row (embedding code, duration, platform name), the
-- education time they give (potentialEduTimeMinutes), his latest status in each (itemStatus, 0 none) and how much of it
-- he watched (percentageComplete, 0 to 100), created and modified (the date of its current version).
SELECT i.id, ifnull(i.titleForLearners, i.title) AS title, i.description, i.image_file_id,
       CAST(ifnull(i.created, i.versionCreated) AS datetime) AS created, i.versionCreated AS modified,
       CAST(i.educationTime AS int) AS potentialEduTimeMinutes,
       v.embeddingCode, v.durationSeconds, p.name AS videoPlatformType,
       CAST(ifnull(s.status, 0) AS int) AS itemStatus,
       CAST(CASE WHEN v.durationSeconds = 0 THEN 0
            ELSE min(100.0, ifnull((SELECT SUM(g.lastPosition - g.startPosition) FROM tblVideoPlaybackSegments g
                                    WHERE g.video_id = i.id AND g.user_id = @learnerUserId), 0) * 100.0 / v.durationSeconds) END AS real) AS percentageComplete
FROM vItemsCurrent i
JOIN tblVideos v ON v.id = i.id AND v.version = (SELECT MAX(x.version) FROM tblVideos x WHERE x.id = i.id)
JOIN tblVideoPlatformTypes p ON p.id = v.platformType
LEFT JOIN vUserItemLastStatus s ON s.user_id = @learnerUserId AND s.item_id = i.id
WHERE i.itemType_id = 9 AND i.deleted IS NULL AND i.isAvailableForLearners = 1
  AND i.id IN (SELECT item_id FROM vUserItems WHERE user_id = @learnerUserId)
ORDER BY ifnull(i.created, i.versionCreated) DESC, i.title;
