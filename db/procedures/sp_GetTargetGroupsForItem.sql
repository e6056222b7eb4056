-- sp_GetTargetGroupsForItem @item_id, @mandator_id: the mandator's target groups that get the item: the education
-- offers they are assigned to are the item, or hold it as a module or as an item of a module.
SELECT tg.id, tg.title, tg.description
FROM tblTargetGroups tg
WHERE tg.mandator_id = @mandator_id
  AND tg.id IN (SELECT et.targetGroup_id FROM tblEduOfferTargetGroups et
                LEFT JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
                LEFT JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
                WHERE (et.eduOffer_id = @item_id OR em.module_id = @item_id OR mi.item_id = @item_id))
ORDER BY tg.title;
