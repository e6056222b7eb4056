-- sp_AssignItemToQualification @id, @itemId, @sortOrder: adds the item to the qualification's committed set (at the end without @sortOrder)
INSERT INTO tblQualificationsItems (qualification_id, item_id, sortOrder, version)
SELECT @id, @itemId, ifnull(@sortOrder, (SELECT COUNT(*) FROM tblQualificationsItems WHERE qualification_id = @id)),
       ifnull((SELECT MAX(version) FROM tblQualificationsItems WHERE qualification_id = @id), 1)
WHERE NOT EXISTS (SELECT 1 FROM tblQualificationsItems WHERE qualification_id = @id AND item_id = @itemId);
