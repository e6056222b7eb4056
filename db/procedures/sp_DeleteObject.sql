-- sp_DeleteObject @id, @current_user_id: deletes the object logically (who and when); return status 1 if there is no
-- such object that is not deleted yet.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblObjects WHERE id = @id AND deleted IS NULL) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tblObjects SET deleted = getdate(), deletedBy_user_id = @current_user_id WHERE id = @id AND deleted IS NULL;
