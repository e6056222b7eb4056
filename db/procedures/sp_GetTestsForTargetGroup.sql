-- sp_GetTestsForTargetGroup @mandator_id, @language_id, @targetGroup_id: the mandator's tests (items of type 0, not
-- deleted) in the language @language_id (or of no language) that the target group gets through its education offers'
-- modules; all of them when @targetGroup_id is NULL.
SELECT t.id, t.title, ifnull(t.titleForLearners, t.title) AS titleForLearners, t.language_id
FROM vItemsCurrent t
WHERE t.mandator_id = @mandator_id AND t.itemType_id = 0 AND t.deleted IS NULL
  AND (t.language_id IS NULL OR @language_id IS NULL OR t.language_id = @language_id)
  AND (@targetGroup_id IS NULL OR t.id IN (
      SELECT mi.item_id FROM tblEduOfferTargetGroups et
      JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
      JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
      WHERE et.targetGroup_id = @targetGroup_id))
ORDER BY t.title;
