-- sp_GetTrainingSeatCounts @mandator_id, @organisationUnit_ids (typeGuidList), @training_id, @onlyWhenReleasedSeatsExist, @multimandator: the seats of an event per organisation unit (only the units of the list when it has rows; only units of @mandator_id unless
-- @multimandator or no mandator is given; with @onlyWhenReleasedSeatsExist only units with released seats), with the users booked on them (bookedUserCount) and the unit's title (the mandator's root unit, whose id is the mandator's, with the mandator's name)
SELECT o.training_id, o.organisationUnit_id, ifnull(ou.title, m.name) AS orgUnitTitle, ifnull(ou.mandator_id, m.id) AS mandator_id, o.seatCount, o.releasedSeatCount,
    CAST((SELECT COUNT(*) FROM vUserTrainingLastStatus s WHERE s.training_id = o.training_id AND s.organisationUnit_id = o.organisationUnit_id
        AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS int) AS bookedUserCount
FROM tblTrainingsOrgUnitSeats o LEFT JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id LEFT JOIN tableMandators m ON m.id = o.organisationUnit_id
WHERE o.training_id = @training_id
    AND (NOT EXISTS (SELECT 1 FROM @organisationUnit_ids) OR o.organisationUnit_id IN (SELECT id FROM @organisationUnit_ids))
    AND (@mandator_id IS NULL OR ifnull(@multimandator, 0) = 1 OR ifnull(ou.mandator_id, m.id) = @mandator_id)
    AND (ifnull(@onlyWhenReleasedSeatsExist, 0) = 0 OR o.releasedSeatCount > 0)
ORDER BY orgUnitTitle;
