-- fn_MatchTargetGroupsByTitle(@targetGroupsToMatch, @mandatorId): each title of @targetGroupsToMatch (typeStringList)
-- once (targetGroupName) with the id of the mandator's target group of that title (targetGroupId; NULL when there is
-- none).
SELECT n.text AS targetGroupName,
    CAST((SELECT MIN(tg.id) FROM tblTargetGroups tg WHERE tg.mandator_id = @mandatorId AND tg.title = n.text) AS int) AS targetGroupId
FROM (SELECT DISTINCT text FROM @targetGroupsToMatch WHERE text IS NOT NULL) n
