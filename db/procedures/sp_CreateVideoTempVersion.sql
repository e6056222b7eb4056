-- sp_CreateVideoTempVersion @id, @mandator_id, @platformType, @embeddingCode, @thresholdPercent, @durationSeconds, @learningObjective, @customPropertiesJson, @version (out): a temporary version of the video row (in tblVideos_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblVideos WHERE id = @id
    UNION ALL SELECT version FROM tblVideos_temp WHERE id = @id COLLATE NOCASE)) AS [@version];
INSERT INTO tblVideos_temp (id, version, mandator_id, platformType, embeddingCode, thresholdPercent, durationSeconds, learningObjective, customPropertiesJson)
VALUES (@id, @version, @mandator_id, @platformType, @embeddingCode, ifnull(@thresholdPercent, 100), ifnull(@durationSeconds, 0), @learningObjective, @customPropertiesJson);
