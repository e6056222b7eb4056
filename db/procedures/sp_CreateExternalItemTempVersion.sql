-- sp_CreateExternalItemTempVersion @id, @startDate, @endDate, @target, @organizer, @courseUnits, @location, @externalItemCategory_id, @version (out): a temporary version of the external item row (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblExternalItems WHERE id = @id), 0) + 1 AS [@version];
INSERT INTO tblExternalItems (id, version, isTempVersion, startDate, endDate, target, organizer, courseUnits, location, externalItemCategory_id)
VALUES (@id, @version, 1, @startDate, @endDate, @target, @organizer, @courseUnits, @location, nullif(@externalItemCategory_id, '00000000-0000-0000-0000-000000000000'));
