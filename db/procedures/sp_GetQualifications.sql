-- sp_GetQualifications @mandator_id, @item_id, @tg_id: the mandator's qualifications (current, not deleted), only those holding the item / the target group when given
SELECT o.id, o.title, ifnull(o.titleForLearners, o.title) AS titleForLearners, o.description, q.minTime, q.minTimeYearly, q.periodDurationMonths, q.periodStepMonths, q.periodBeginning, q.referenceKey
FROM tblObjects o
JOIN tblQualifications q ON q.id = o.id AND q.version = (SELECT MAX(x.version) FROM tblQualifications x WHERE x.id = q.id)
WHERE o.mandator_id = @mandator_id AND o.objectType = 1 AND o.deleted IS NULL
  AND o.isTempVersion = 0 AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
  AND (@item_id IS NULL OR EXISTS (SELECT 1 FROM tblQualificationsItems qi WHERE qi.qualification_id = o.id AND qi.item_id = @item_id))
  AND (@tg_id IS NULL OR EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt WHERE qt.qualification_id = o.id AND qt.targetGroup_id = @tg_id))
ORDER BY o.title;
