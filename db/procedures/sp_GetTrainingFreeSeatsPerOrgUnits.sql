-- sp_GetTrainingFreeSeatsPerOrgUnits @training_id, @multimandator: the seats of an event per organisation unit (of the event's mandator; of all with @multimandator) with the users booked on them (bookedUserCount), the unit's title (orgUnitTitle; the mandator's name for its root unit, whose id is the mandator's)
-- and the nearest unit above it that has seats in the event (parentOuWithSeats_id, NULL: none); and a row with the empty id for the seats no unit holds (maxParticipants less the units' seats) and the users booked without a unit
WITH RECURSIVE seats AS (
    SELECT o.organisationUnit_id, o.seatCount, ifnull(ou.title, m.name) AS title, ou.parent_id
    FROM tblTrainingsOrgUnitSeats o JOIN tblTrainings t ON t.id = o.training_id
    LEFT JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id LEFT JOIN tableMandators m ON m.id = o.organisationUnit_id
    WHERE o.training_id = @training_id AND (ifnull(@multimandator, 0) = 1 OR ifnull(ou.mandator_id, m.id) = t.mandator_id)
),
up(unit_id, ancestor_id, depth) AS (
    SELECT organisationUnit_id, parent_id, 1 FROM seats WHERE parent_id IS NOT NULL
    UNION ALL SELECT up.unit_id, ou.parent_id, up.depth + 1 FROM up JOIN tblOrganisationUnits ou ON ou.id = up.ancestor_id
    WHERE ou.parent_id IS NOT NULL AND up.depth < 100 AND up.ancestor_id NOT IN (SELECT organisationUnit_id FROM seats)
)
SELECT CAST(s.organisationUnit_id AS uniqueidentifier) AS organisationUnit_id, CAST(s.seatCount AS int) AS seatCount,
    CAST((SELECT COUNT(*) FROM vUserTrainingLastStatus b WHERE b.training_id = @training_id AND b.organisationUnit_id = s.organisationUnit_id
        AND b.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS int) AS bookedUserCount,
    CAST((SELECT up.ancestor_id FROM up WHERE up.unit_id = s.organisationUnit_id AND up.ancestor_id IN (SELECT organisationUnit_id FROM seats)) AS uniqueidentifier) AS parentOuWithSeats_id,
    CAST(s.title AS nvarchar) AS orgUnitTitle
FROM seats s
UNION ALL
SELECT CAST('00000000-0000-0000-0000-000000000000' AS uniqueidentifier), CAST(max(ifnull(t.maxParticipants, 0) - ifnull((SELECT SUM(seatCount) FROM seats), 0), 0) AS int),
    CAST((SELECT COUNT(*) FROM vUserTrainingLastStatus b WHERE b.training_id = t.id AND b.organisationUnit_id IS NULL
        AND b.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS int), NULL, NULL
FROM tblTrainings t WHERE t.id = @training_id;
