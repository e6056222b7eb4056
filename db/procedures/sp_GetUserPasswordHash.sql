-- sp_GetUserPasswordHash @mandator_id, @logon: the encrypted password of the user of the mandator with that login.
SELECT password
FROM tableUsers
WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0;
