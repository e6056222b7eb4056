-- sp_IsUserTrainer @user_id: return status 1 when the user is an internal trainer (a trainer record, not deleted,
-- points at him), else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainers WHERE user_id = @user_id AND isDeleted = 0) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
