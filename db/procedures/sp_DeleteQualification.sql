-- sp_DeleteQualification @id, @current_user_id: marks the qualification deleted (its object rows, by @current_user_id);
-- its assignments and the users' periods stay for the statistics. Return 1: no such qualification that is not deleted.
UPDATE tblObjects SET deleted = getdate(), deletedBy_user_id = @current_user_id
WHERE id = @id AND objectType = 1 AND deleted IS NULL;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
