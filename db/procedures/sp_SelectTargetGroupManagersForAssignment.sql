-- sp_SelectTargetGroupManagersForAssignment @id, @mandator_id, @intList (typeIntList): the users who may manage target
-- groups (not deleted, a role above the learner's) of the mandator (@mandator_id, or that of the target group @id), by
-- name (Title: last name, first name (login)); IsAssigned: in @intList, the managers chosen so far, or, when it holds
-- none, a manager of the target group @id.
SELECT u.intUserCn AS Id,
    CAST(ifnull(u.lastname, '') || ', ' || ifnull(u.firstname, '') || ' (' || u.descUserCn || ')' AS nvarchar(255)) AS Title,
    CAST(CASE WHEN u.intUserCn IN (SELECT id FROM @intList)
              OR (NOT EXISTS (SELECT 1 FROM @intList)
                  AND EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = @id AND m.user_id = u.intUserCn))
         THEN 1 ELSE 0 END AS bit) AS IsAssigned,
    CAST(0 AS bit) AS IsReadOnly
FROM v_Users u
WHERE u.mandator_id = ifnull(@mandator_id, (SELECT mandator_id FROM tblTargetGroups WHERE id = @id))
  AND ifnull(u.securityId, 0) > 10 AND ifnull(u.userType, 0) = 0
ORDER BY u.lastname, u.firstname, u.descUserCn;

SELECT 0 AS [@RETURN_VALUE];
