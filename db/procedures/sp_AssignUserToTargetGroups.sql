-- sp_AssignUserToTargetGroups @intUserId, @vchTarGrpsAdd (comma-separated target group ids), @addingType, @addingExecutedBy:
-- adds the user to each of those target groups that the user is not yet in.
WITH RECURSIVE ids(id, rest) AS (
    SELECT NULL, replace(@vchTarGrpsAdd, ' ', '') || ','
    UNION ALL
    SELECT substr(rest, 1, instr(rest, ',') - 1), substr(rest, instr(rest, ',') + 1)
    FROM ids WHERE rest <> ''
)
INSERT INTO tblUsersTargetGroups (UserCn, targetGroup_id, addingType, addingExecutedBy)
SELECT DISTINCT @intUserId, CAST(id AS int), @addingType, @addingExecutedBy
FROM ids
WHERE id IS NOT NULL AND id <> ''
  AND NOT EXISTS (SELECT 1 FROM tblUsersTargetGroups utg
                  WHERE utg.UserCn = @intUserId AND utg.targetGroup_id = CAST(ids.id AS int));

SELECT 0 AS [@RETURN_VALUE];
