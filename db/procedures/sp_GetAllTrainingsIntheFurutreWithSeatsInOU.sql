-- sp_GetAllTrainingsIntheFurutreWithSeatsInOU @ouId, @oldParent: the events to come (not cancelled) with seats for the organisation unit @ouId or for its former parent unit @oldParent or a unit above that (whose users' waiting lists may advance now that the unit moved)
WITH RECURSIVE above(id, depth) AS (
    SELECT @oldParent, 0 WHERE @oldParent IS NOT NULL
    UNION ALL SELECT ou.parent_id, above.depth + 1 FROM tblOrganisationUnits ou JOIN above ON ou.id = above.id WHERE ou.parent_id IS NOT NULL AND above.depth < 100
)
SELECT DISTINCT t.id
FROM tblTrainings t JOIN tblTrainingsOrgUnitSeats o ON o.training_id = t.id
WHERE t.startDate > getdate() AND t.isCancelled = 0 AND o.seatCount > 0
    AND (o.organisationUnit_id = @ouId OR o.organisationUnit_id IN (SELECT id FROM above));
