-- sp_GetTargetGroupsForAssigning @mandator_id, @admin_user_id, @authorizedAllTargetGroup,
-- @authorizedForAllOUTargetGroups, @edit_user_id: the target groups of the mandator for assigning the user
-- @edit_user_id (-1: a new user): those the administrator may see (fn_GetVisibleTargetGroups: all, those he owns or
-- manages, with @authorizedForAllOUTargetGroups those his organisation units have a right on) and those the user is in;
-- IsAssigned: the user is in it; IsReadOnly: the administrator may not see it, or a target group assignment rule made
-- the assignment (addingType 6).
SELECT tg.id AS Id, tg.title AS Title,
    CAST(CASE WHEN utg.UserCn IS NULL THEN 0 ELSE 1 END AS bit) AS IsAssigned,
    CAST(CASE WHEN v.id IS NULL OR utg.addingType = 6 THEN 1 ELSE 0 END AS bit) AS IsReadOnly
FROM tblTargetGroups tg
LEFT JOIN tblUsersTargetGroups utg ON utg.targetGroup_id = tg.id AND utg.UserCn = @edit_user_id
LEFT JOIN (SELECT id FROM dbo.fn_GetVisibleTargetGroups(@admin_user_id, @authorizedAllTargetGroup, @authorizedForAllOUTargetGroups)) v ON v.id = tg.id
WHERE tg.mandator_id = @mandator_id AND (v.id IS NOT NULL OR utg.UserCn IS NOT NULL)
ORDER BY tg.title;

SELECT 0 AS [@RETURN_VALUE];
