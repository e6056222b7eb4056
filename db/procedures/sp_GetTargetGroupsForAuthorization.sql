-- sp_GetTargetGroupsForAuthorization @mandator_id, @admin_user_id, @authorizedAllTargetGroup,
-- @authorizedForAllOUTargetGroups, @edit_user_id | @user_id, @authorized_only, @tgm_user_id: the target groups of a
-- mandator with whether a user manages them (IsAssigned), called two ways:
-- - for making the user @edit_user_id a manager: the target groups of @mandator_id the administrator @admin_user_id may
--   see (fn_GetVisibleTargetGroups) and those the user manages; IsReadOnly: the administrator may not see it;
-- - the target groups of the mandator of @user_id (with @authorized_only 1 only those he manages; with @tgm_user_id
--   only those that target group manager owns or manages).
SELECT tg.id AS Id, tg.title AS Title, tg.description,
    CAST(CASE WHEN m.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS IsAssigned,
    CAST(CASE WHEN @admin_user_id IS NOT NULL AND v.id IS NULL THEN 1 ELSE 0 END AS bit) AS IsReadOnly
FROM tblTargetGroups tg
LEFT JOIN tblTargetGroupManagers m ON m.targetGroup_id = tg.id AND m.user_id = ifnull(@edit_user_id, @user_id)
LEFT JOIN (SELECT id FROM dbo.fn_GetVisibleTargetGroups(@admin_user_id, @authorizedAllTargetGroup, @authorizedForAllOUTargetGroups)) v ON v.id = tg.id
WHERE tg.mandator_id = ifnull(@mandator_id, (SELECT mandator_id FROM tableUsers WHERE intUserCn = @user_id))
  AND (@admin_user_id IS NULL OR v.id IS NOT NULL OR m.user_id IS NOT NULL)
  AND (ifnull(@authorized_only, 0) = 0 OR m.user_id IS NOT NULL)
  AND (@tgm_user_id IS NULL OR tg.owner_id = @tgm_user_id
       OR tg.id IN (SELECT targetGroup_id FROM tblTargetGroupManagers WHERE user_id = @tgm_user_id))
ORDER BY tg.title;

SELECT 0 AS [@RETURN_VALUE];
