-- sp_GetTestsForTargetGroups @mandator_id, @targetGroups (typeIntList; NULL or no rows: all target groups), @lang_id:
-- the mandator's tests (items of type 0, not deleted) in the language @lang_id (or of no language) that one of the
-- target groups gets (a test in a module of an education offer assigned to it); all the mandator's tests without target
-- groups.
SELECT t.id, t.title, ifnull(t.titleForLearners, t.title) AS titleForLearners, t.language_id
FROM vItemsCurrent t
WHERE t.mandator_id = @mandator_id AND t.itemType_id = 0 AND t.deleted IS NULL
  AND (@lang_id IS NULL OR ifnull(t.language_id, @lang_id) = @lang_id)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroups) OR EXISTS (
      SELECT 1 FROM @targetGroups g
      JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = g.id
      JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
      JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0 AND mi.item_id = t.id))
ORDER BY t.title;
