-- sp_GetTargetGroupsWithTests @mandator_id, @tgm_user_id: the mandator's target groups that get a test (an item of type
-- 0 in a module of an education offer they are assigned to), with how many (testCount); with @tgm_user_id only those
-- that user owns or manages.
SELECT tg.id, tg.title, CAST(COUNT(DISTINCT t.id) AS int) AS testCount
FROM tblTargetGroups tg
JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = tg.id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
JOIN vItemsCurrent t ON t.id = mi.item_id AND t.itemType_id = 0 AND t.deleted IS NULL
WHERE tg.mandator_id = @mandator_id
  AND (@tgm_user_id IS NULL OR tg.owner_id = @tgm_user_id
       OR tg.id IN (SELECT targetGroup_id FROM tblTargetGroupManagers WHERE user_id = @tgm_user_id))
GROUP BY tg.id, tg.title
ORDER BY tg.title;
