-- sp_GetUserLastLoginDate @user_id: when the user logged on last (the start of his latest session; NULL when never).
SELECT CAST(max(loginDate) AS datetime) AS lastLoginDate
FROM tblUserSessions
WHERE user_id = @user_id;
