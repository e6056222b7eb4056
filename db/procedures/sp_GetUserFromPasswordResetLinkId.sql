-- sp_GetUserFromPasswordResetLinkId @passwordResetLink_id: the id of the user with that password reset link id, when the
-- link was made within the last day.
SELECT intUserCn AS user_id
FROM tableUsers
WHERE passwordResetLinkId = @passwordResetLink_id AND deleted = 0 AND passwordResetLinkCreated >= DATEADD(day, -1, getdate());
