-- sp_GetSelfRegistrationTargetGroups @mandator_id, @selfRegistrationLink_id, @onlySelectedTGs, @tgm_user_id: the target
-- groups of the mandator (only those the user @tgm_user_id manages, when given) with whether the link assigns them
-- (isSelected); with @onlySelectedTGs = 1 only those the link assigns.
SELECT tg.id AS targetGroup_id, tg.title, tg.description,
    CAST(CASE WHEN lt.targetGroup_id IS NULL THEN 0 ELSE 1 END AS bit) AS isSelected
FROM tblTargetGroups tg
LEFT JOIN tblSelfRegistrationLinksTargetGroups lt ON lt.targetGroup_id = tg.id AND lt.selfRegistrationLink_id = @selfRegistrationLink_id
WHERE tg.mandator_id = @mandator_id
  AND (ifnull(@onlySelectedTGs, 0) = 0 OR lt.targetGroup_id IS NOT NULL)
  AND (@tgm_user_id IS NULL OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @tgm_user_id))
ORDER BY tg.title;
