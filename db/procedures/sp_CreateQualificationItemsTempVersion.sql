-- sp_CreateQualificationItemsTempVersion @qualification_id, @assignedItems (typeGuidList, in order), @version (out): a temporary version of the qualification's set of items (in tblQualificationsItems_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblQualificationsItems WHERE qualification_id = @qualification_id
    UNION ALL SELECT version FROM tblQualificationsItems_temp WHERE qualification_id = @qualification_id COLLATE NOCASE)) AS [@version];
INSERT INTO tblQualificationsItems_temp (qualification_id, item_id, sortOrder, version)
SELECT @qualification_id, a.id, row_number() OVER (ORDER BY a.rowid) - 1, @version FROM @assignedItems a;
