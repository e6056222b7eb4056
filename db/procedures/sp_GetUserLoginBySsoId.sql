-- sp_GetUserLoginBySsoId @mandator_id, @sso_id: the login of the user (not deleted) of the mandator with that single
-- sign-on id (no row when there is none).
SELECT descUserCn
FROM tableUsers
WHERE mandator_id = @mandator_id AND sso_id = @sso_id AND deleted = 0
ORDER BY intUserCn
LIMIT 1;
