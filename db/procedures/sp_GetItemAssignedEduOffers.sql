-- sp_GetItemAssignedEduOffers @item_id, @mandator_id, @language_id, @defaultLanguage_id: the education offers (id,
-- title) of the mandator that hold a module the item is in (or the module itself).
SELECT DISTINCT e.id, e.title, ifnull(e.titleForLearners, e.title) AS titleForLearners
FROM tblEduOfferModules em
JOIN vItemsCurrent e ON e.id = em.eduOffer_id
WHERE em.isTempVersion = 0
  AND (em.module_id = @item_id
       OR em.module_id IN (SELECT mi.module_id FROM tblModuleItems mi WHERE mi.item_id = @item_id AND mi.isTempVersion = 0))
  AND e.mandator_id = @mandator_id AND e.deleted IS NULL
  AND (@language_id IS NULL OR @defaultLanguage_id IS NULL OR e.language_id IS NULL
       OR e.language_id IN (@language_id, @defaultLanguage_id))
ORDER BY e.title;
