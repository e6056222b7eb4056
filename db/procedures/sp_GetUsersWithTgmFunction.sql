-- sp_GetUsersWithTgmFunction @targetGroup_id, @mandator_id: the users of the mandator who may manage target groups (not
-- deleted, a role above the learner's, no script or system user), with whether they manage the target group
-- @targetGroup_id (isManager; 0 for all when it is NULL).
SELECT u.intUserCn AS user_id, u.firstname AS Vorname, u.lastname AS Nachname, u.descUserCn,
    CAST(EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = @targetGroup_id AND m.user_id = u.intUserCn) AS bit) AS isManager
FROM v_Users u
WHERE u.mandator_id = @mandator_id AND ifnull(u.securityId, 0) > 10 AND ifnull(u.userType, 0) = 0
ORDER BY u.lastname, u.firstname;
