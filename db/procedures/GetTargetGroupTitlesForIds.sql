-- GetTargetGroupTitlesForIds @targetGroup_ids (typeIntList): the id and title of each of those target groups.
SELECT tg.id, tg.title
FROM tblTargetGroups tg
WHERE tg.id IN (SELECT id FROM @targetGroup_ids)
ORDER BY tg.title;
