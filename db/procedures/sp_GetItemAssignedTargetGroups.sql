-- sp_GetItemAssignedTargetGroups @item_id, @current_user_id, @mandator_id, @multimandator,
-- @isAuthorizedForAllTargetGroups, @isAuthorizedForAllOUTargetGroups: the target groups that get the item (the
-- education offers they are assigned to are the item or hold it, as a module or in one), of the mandator (of every
-- mandator with @multimandator 1), that the current user may see (fn_GetVisibleTargetGroups; those of other mandators
-- only with @isAuthorizedForAllTargetGroups); with the name of their mandator.
SELECT DISTINCT tg.id, tg.title, tg.description, tg.mandator_id, m.name AS mandatorName
FROM tblEduOfferTargetGroups et
LEFT JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
LEFT JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
JOIN tblTargetGroups tg ON tg.id = et.targetGroup_id
JOIN tableMandators m ON m.id = tg.mandator_id
WHERE (et.eduOffer_id = @item_id OR em.module_id = @item_id OR mi.item_id = @item_id)
  AND (tg.mandator_id = @mandator_id OR ifnull(@multimandator, 0) = 1)
  AND (tg.id IN (SELECT id FROM dbo.fn_GetVisibleTargetGroups(@current_user_id, @isAuthorizedForAllTargetGroups, @isAuthorizedForAllOUTargetGroups))
       OR (tg.mandator_id <> @mandator_id AND @isAuthorizedForAllTargetGroups = 1))
ORDER BY tg.title;
