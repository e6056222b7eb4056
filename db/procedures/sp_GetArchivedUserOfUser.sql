-- sp_GetArchivedUserOfUser @user_id: the archived user of a user
SELECT archivedUser_id FROM tblArchivedUsers WHERE user_id = @user_id;
