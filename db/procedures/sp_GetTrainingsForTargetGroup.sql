-- sp_GetTrainingsForTargetGroup @mandator_id, @targetGroup_id: the mandator's training events (not deleted) that the
-- target group gets: their training title (or the event itself) is an item of a module of an education offer assigned
-- to it; all of the mandator's when @targetGroup_id is NULL; with the title of the training title, start and end.
SELECT t.id, t.trainingTitle_id, i.title, t.startDate, t.endDate, t.location
FROM tblTrainings t
JOIN vItemsCurrent i ON i.id = t.trainingTitle_id AND i.deleted IS NULL
WHERE t.mandator_id = @mandator_id
  AND (@targetGroup_id IS NULL OR EXISTS (
      SELECT 1 FROM tblEduOfferTargetGroups et
      JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
      JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
      WHERE et.targetGroup_id = @targetGroup_id AND mi.item_id IN (t.trainingTitle_id, t.id)))
ORDER BY t.startDate, i.title;
