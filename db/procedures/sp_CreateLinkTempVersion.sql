-- sp_CreateLinkTempVersion @id, @mandator_id, @category_id, @url, @version (out): a temporary version of the link row (in tblLinks_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblLinks WHERE id = @id
    UNION ALL SELECT version FROM tblLinks_temp WHERE id = @id COLLATE NOCASE)) AS [@version];
INSERT INTO tblLinks_temp (id, version, mandator_id, category_id, url)
VALUES (@id, @version, @mandator_id, nullif(@category_id, '00000000-0000-0000-0000-000000000000'), @url);
