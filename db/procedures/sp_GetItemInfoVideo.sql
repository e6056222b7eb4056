-- sp_GetItemInfoVideo @item_id, @version: what the info page of a video shows (of that item version, else the current
-- one): its texts, image and education time with the video row of that version (the latest not above it): duration,
-- threshold, learning objective, embedding code and platform.
SELECT i.id, i.version, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.description,
       i.image_file_id, i.educationTime, v.durationSeconds, v.thresholdPercent, v.learningObjective, v.embeddingCode,
       v.platformType, p.name AS platformName, p.isEmbeddedSource
FROM tblItems i
JOIN tblVideos v ON v.id = i.id AND v.version = (SELECT MAX(x.version) FROM tblVideos x WHERE x.id = i.id AND x.version <= i.version)
JOIN tblVideoPlatformTypes p ON p.id = v.platformType
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
