-- sp_GetUsersInTargetGroupsCount @mandator_id, @vchTargetGroups (typeIntList), @count OUTPUT: how many users (not
-- deleted; of the mandator when it is given) are in at least one of the target groups.
SELECT COUNT(DISTINCT utg.UserCn) AS [@count]
FROM tblUsersTargetGroups utg
JOIN v_Users u ON u.intUserCn = utg.UserCn
WHERE utg.targetGroup_id IN (SELECT id FROM @vchTargetGroups)
  AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id);

SELECT 0 AS [@RETURN_VALUE];
