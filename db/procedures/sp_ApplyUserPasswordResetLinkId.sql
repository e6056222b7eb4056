-- sp_ApplyUserPasswordResetLinkId @user_id, @passwordResetLink_id: gives the user a new password reset link id
-- (replacing an older one). Return status 0; 1 when there is no such user.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND deleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableUsers SET passwordResetLinkId = @passwordResetLink_id, passwordResetLinkCreated = getdate()
WHERE intUserCn = @user_id AND deleted = 0;
