-- sp_GetTargetGroupsByIDs @targetGroupIDs (typeIntList): those target groups.
SELECT tg.id, tg.versioning_id, tg.mandator_id, tg.title, tg.titleForLearners, tg.description, tg.version
FROM tblTargetGroups tg
WHERE tg.id IN (SELECT id FROM @targetGroupIDs)
ORDER BY tg.title;
