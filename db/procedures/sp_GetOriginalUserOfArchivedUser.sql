-- sp_GetOriginalUserOfArchivedUser @archivedUser_id: the user an archived user stands for
SELECT user_id FROM tblArchivedUsers WHERE archivedUser_id = @archivedUser_id;
