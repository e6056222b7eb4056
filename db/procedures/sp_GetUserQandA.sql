-- sp_GetUserQandA @mandatorid, @username, @userid: the security question and its answer (question, answer) of the user
-- (not deleted) of the mandator with the login @username, or with the id @userid when no login is given; no row when
-- there is no such user or he has chosen no question.
SELECT intUserCn AS user_id, securityQuestion AS question, securityAnswer AS answer
FROM tableUsers
WHERE mandator_id = @mandatorid AND deleted = 0 AND securityQuestion IS NOT NULL
  AND (descUserCn = @username OR (@username IS NULL AND intUserCn = @userid));
