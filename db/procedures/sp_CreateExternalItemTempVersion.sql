-- sp_CreateExternalItemTempVersion @id, @startDate, @endDate, @target, @organizer, @courseUnits, @location, @externalItemCategory_id, @version (out): a temporary version of the external item row (in tblExternalItems_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblExternalItems WHERE id = @id
    UNION ALL SELECT version FROM tblExternalItems_temp WHERE id = @id COLLATE NOCASE)) AS [@version];
INSERT INTO tblExternalItems_temp (id, version, startDate, endDate, target, organizer, courseUnits, location, externalItemCategory_id)
VALUES (@id, @version, @startDate, @endDate, @target, @organizer, @courseUnits, @location, nullif(@externalItemCategory_id, '00000000-0000-0000-0000-000000000000'));
