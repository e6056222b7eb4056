-- sp_ApplyUserToTargetGroup @intUserId, @intTargetGroup, @addingType, @addingExecutedBy:
-- adds the user to the target group, unless the user is in it already.
INSERT INTO tblUsersTargetGroups (UserCn, targetGroup_id, addingType, addingExecutedBy)
SELECT @intUserId, @intTargetGroup, @addingType, @addingExecutedBy
WHERE @intTargetGroup IS NOT NULL
  AND NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups WHERE UserCn = @intUserId AND targetGroup_id = @intTargetGroup);

SELECT 0 AS [@RETURN_VALUE];
