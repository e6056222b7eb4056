-- sp_ApplyTargetGroupsToUser @intUser, @vchTargetGroupsToAssign (typeIntList), @vchTargetGroupsToResign (typeIntList),
-- @addingType, @addingExecutedBy: adds the user to the first target groups (unless he is in them) and removes him from the
-- second ones.
DELETE FROM tblUsersTargetGroups
WHERE UserCn = @intUser AND targetGroup_id IN (SELECT id FROM @vchTargetGroupsToResign)
  AND targetGroup_id NOT IN (SELECT id FROM @vchTargetGroupsToAssign);

INSERT INTO tblUsersTargetGroups (UserCn, targetGroup_id, addingType, addingExecutedBy)
SELECT DISTINCT @intUser, a.id, @addingType, @addingExecutedBy
FROM @vchTargetGroupsToAssign a
WHERE EXISTS (SELECT 1 FROM tblTargetGroups WHERE id = a.id)
  AND NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups x WHERE x.UserCn = @intUser AND x.targetGroup_id = a.id);

SELECT 0 AS [@RETURN_VALUE];
