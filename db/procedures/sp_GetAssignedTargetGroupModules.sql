-- sp_GetAssignedTargetGroupModules @targetGroupId, @mandatorId: the modules (id, title) of the mandator that the target
-- group gets through the education offers it is assigned to.
SELECT DISTINCT m.id, m.title
FROM tblEduOfferTargetGroups et
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN vItemsCurrent m ON m.id = em.module_id
WHERE et.targetGroup_id = @targetGroupId AND m.mandator_id = @mandatorId AND m.deleted IS NULL
ORDER BY m.title;

SELECT 0 AS [@RETURN_VALUE];
