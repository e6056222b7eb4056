-- sp_SetUserQandA @intUserCn, @question, @answer: stores the security question the user chose and its answer.
-- Return status 0; 1 when there is no such user (not deleted).
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @intUserCn AND deleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableUsers SET securityQuestion = @question, securityAnswer = @answer, modified = getdate()
WHERE intUserCn = @intUserCn AND @RETURN_VALUE = 0;
