-- sp_GetTargetGroupInfos @targetGroupId, @numOfUsers OUTPUT: how many users (not deleted) are in the target group.
SELECT COUNT(*) AS [@numOfUsers]
FROM tblUsersTargetGroups utg JOIN v_Users u ON u.intUserCn = utg.UserCn
WHERE utg.targetGroup_id = @targetGroupId;

SELECT 0 AS [@RETURN_VALUE];
