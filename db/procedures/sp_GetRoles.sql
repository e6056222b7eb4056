-- sp_GetRoles @intUserCn, @mandator_id: the roles the user of that mandator has: those up to the user's role
-- (tableUsers.securityId); all roles when @intUserCn is NULL. Return status 0.
SELECT r.id, r.name
FROM tblRoles r
WHERE @intUserCn IS NULL
   OR r.id <= (SELECT u.securityId FROM tableUsers u
               WHERE u.intUserCn = @intUserCn AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id))
ORDER BY r.id;
