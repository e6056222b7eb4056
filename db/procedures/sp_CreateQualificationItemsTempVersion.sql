-- sp_CreateQualificationItemsTempVersion @qualification_id, @assignedItems (typeGuidList, in order), @version (out): a temporary version of the qualification's set of items (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblQualificationsItems WHERE qualification_id = @qualification_id), 0) + 1 AS [@version];
INSERT INTO tblQualificationsItems (qualification_id, item_id, sortOrder, version, isTempVersion)
SELECT @qualification_id, a.id, row_number() OVER (ORDER BY a.rowid) - 1, @version, 1 FROM @assignedItems a;
