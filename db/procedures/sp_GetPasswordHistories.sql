-- sp_GetPasswordHistories @user_id: the user's former passwords (encrypted), newest first.
SELECT password, created
FROM tblUsersPasswordHistory
WHERE user_id = @user_id
ORDER BY created DESC, id DESC;
