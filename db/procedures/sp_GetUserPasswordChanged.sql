-- sp_GetUserPasswordChanged @mandator_id, @logon: when the password of the user (not deleted) of the mandator with that
-- login was set last (NULL when never; no row when there is no such user).
SELECT passwordChanged
FROM tableUsers
WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0;
