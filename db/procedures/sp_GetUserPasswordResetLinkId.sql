-- sp_GetUserPasswordResetLinkId @user_id: the user's current password reset link id.
SELECT passwordResetLinkId
FROM tableUsers
WHERE intUserCn = @user_id AND passwordResetLinkId IS NOT NULL;
