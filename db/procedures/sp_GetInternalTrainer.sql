-- sp_GetInternalTrainer @mandatorId, @userId: the id of the user's (not deleted) trainer of the mandator (or a multi-mandator one); no row when the user is no trainer
SELECT id FROM tblTrainers
WHERE user_id = @userId AND isDeleted = 0 AND (mandator_id = @mandatorId OR multiMandator = 1)
ORDER BY CASE WHEN mandator_id = @mandatorId THEN 0 ELSE 1 END
LIMIT 1;
