-- sp_CreateLinkTempVersion @id, @mandator_id, @category_id, @url, @version (out): a temporary version of the link row (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblLinks WHERE id = @id), 0) + 1 AS [@version];
INSERT INTO tblLinks (id, version, isTempVersion, mandator_id, category_id, url)
VALUES (@id, @version, 1, @mandator_id, nullif(@category_id, '00000000-0000-0000-0000-000000000000'), @url);
