-- sp_GetRoles @intUserCn, @mandator_id: the roles the user of that mandator has: the user's role (tableUsers.securityId)
-- and the roles below it from the learner up; all roles when @intUserCn is NULL. Return status 0.
SELECT r.id, r.name
FROM tblRoles r
WHERE @intUserCn IS NULL
   OR EXISTS (SELECT 1 FROM tableUsers u
              WHERE u.intUserCn = @intUserCn AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
                AND (r.id = u.securityId OR r.id BETWEEN 10 AND u.securityId))
ORDER BY r.id;
