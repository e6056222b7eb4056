-- sp_CreateVideoTempVersion @id, @mandator_id, @platformType, @embeddingCode, @thresholdPercent, @durationSeconds, @learningObjective, @customPropertiesJson, @version (out): a temporary version of the video row (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblVideos WHERE id = @id), 0) + 1 AS [@version];
INSERT INTO tblVideos (id, version, isTempVersion, mandator_id, platformType, embeddingCode, thresholdPercent, durationSeconds, learningObjective, customPropertiesJson)
VALUES (@id, @version, 1, @mandator_id, @platformType, @embeddingCode, ifnull(@thresholdPercent, 100), ifnull(@durationSeconds, 0), @learningObjective, @customPropertiesJson);
