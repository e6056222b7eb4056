-- sp_GetTrainingRegisteredSeatsPerOrgUnits @training_id, @multimandator: the seats taken in an event per organisation unit that gives them
-- (bookingOrganisationUnit_id) and mandator of the users: bookedUserCount, the unit's released seats (releasedSeatCount, NULL: the unit has no seats of
-- its own) and the users waiting for a seat of the event (waitingListCount, the same in every row); without @multimandator only the users of the event's
-- mandator
SELECT s.organisationUnit_id AS bookingOrganisationUnit_id, u.mandator_id, CAST(COUNT(*) AS int) AS bookedUserCount,
    CAST((SELECT o.releasedSeatCount FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id AND o.organisationUnit_id = s.organisationUnit_id) AS int) AS releasedSeatCount,
    CAST((SELECT v.waitingCount FROM vTrainingSeats v WHERE v.training_id = t.id) AS int) AS waitingListCount
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN tableUsers u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (ifnull(@multimandator, 0) = 1 OR u.mandator_id = t.mandator_id)
GROUP BY s.organisationUnit_id, u.mandator_id
ORDER BY s.organisationUnit_id, u.mandator_id;
