-- sp_IsForumBlockedForUser @user_id, @forum_id, @isBlocked OUTPUT: whether the user may not open the forum (item type 4; see fn_IsAreaBlockedForUser)
SELECT dbo.fn_IsAreaBlockedForUser(@user_id, @forum_id, 4) AS [@isBlocked];
