-- sp_DeleteItem @current_user_id, @item_id, @combineModules: deletes the item logically (keeps who deleted it and when)
-- and takes it out of modules and topic areas; return status 1 if there is no such item that is not deleted yet.
SELECT CASE WHEN EXISTS (SELECT 1 FROM vItemsCurrent WHERE id = @item_id AND deleted IS NULL) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tblItems SET deleted = getdate(), deletedBy_user_id = @current_user_id
WHERE id = @item_id AND deleted IS NULL AND @RETURN_VALUE = 0;

DELETE FROM tblModuleItems WHERE item_id = @item_id AND @RETURN_VALUE = 0 AND (@combineModules = 1 OR itemType_id <> 1001 OR itemType_id IS NULL);
DELETE FROM tblTopicAreaItems WHERE item_id = @item_id AND @RETURN_VALUE = 0;
