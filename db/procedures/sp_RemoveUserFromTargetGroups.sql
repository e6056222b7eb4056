-- sp_RemoveUserFromTargetGroups @intUserId, @vchTarGrpsRemove (comma-separated target group ids):
-- removes the user from those target groups.
DELETE FROM tblUsersTargetGroups
WHERE UserCn = @intUserId
  AND instr(',' || replace(@vchTarGrpsRemove, ' ', '') || ',', ',' || targetGroup_id || ',') > 0;

SELECT 0 AS [@RETURN_VALUE];
