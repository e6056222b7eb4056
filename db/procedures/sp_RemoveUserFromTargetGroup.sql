-- sp_RemoveUserFromTargetGroup @intUserId, @intTargetGroup (, @keepDefault, @removingType, @removingExecutedBy, @rule_id):
-- removes the user from the target group.
DELETE FROM tblUsersTargetGroups
WHERE UserCn = @intUserId AND targetGroup_id = @intTargetGroup;

SELECT 0 AS [@RETURN_VALUE];
