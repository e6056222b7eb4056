-- sp_GetUserExcludedMenuItems @intUserCn, @mandator_id: the menu items (menuItem_id) the user of the mandator is kept
-- out of: those that every role of the user (his role and the roles below it from the learner up, as sp_GetRoles) is
-- kept out of in the mandator (tblRolesMenuItems).
SELECT DISTINCT rm.menuItem_id
FROM tblRolesMenuItems rm
JOIN tableUsers u ON u.intUserCn = @intUserCn AND u.mandator_id = @mandator_id
WHERE rm.mandator_id = @mandator_id
  AND NOT EXISTS (SELECT 1 FROM tblRoles r
                  WHERE (r.id = u.securityId OR r.id BETWEEN 10 AND u.securityId)
                    AND NOT EXISTS (SELECT 1 FROM tblRolesMenuItems x
                                    WHERE x.mandator_id = @mandator_id AND x.role_id = r.id AND x.menuItem_id = rm.menuItem_id))
ORDER BY rm.menuItem_id;
