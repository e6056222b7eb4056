-- sp_GetTrainingSeatsCountOrgUnit @mandator_id, @training_id, @trainingTitle_id, @user_id, @hasFunctionForAllMandators, @hasFunctionForAllOrgUnits, @multimandator: the seats per organisation unit
-- with the users booked on them, of the event (no @training_id: of all events of the title @trainingTitle_id); only units of @mandator_id unless the mandator is multi-mandator
-- (@multimandator) and the user may organise for all mandators (@hasFunctionForAllMandators); only units @user_id is assigned to unless he may organise for all units (@hasFunctionForAllOrgUnits)
SELECT o.organisationUnit_id, o.training_id, o.seatCount, o.releasedSeatCount,
    (SELECT COUNT(*) FROM vUserTrainingLastStatus s WHERE s.training_id = o.training_id AND s.organisationUnit_id = o.organisationUnit_id
        AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS bookedUserCount
FROM tblTrainingsOrgUnitSeats o
JOIN tblTrainings t ON t.id = o.training_id
JOIN tblOrganisationUnits ou ON ou.id = o.organisationUnit_id
WHERE (o.training_id = @training_id OR (@training_id IS NULL AND t.trainingTitle_id = @trainingTitle_id))
    AND (@mandator_id IS NULL OR ou.mandator_id = @mandator_id OR (ifnull(@multimandator, 0) = 1 AND ifnull(@hasFunctionForAllMandators, 0) = 1))
    AND (@user_id IS NULL OR ifnull(@hasFunctionForAllOrgUnits, 0) = 1
        OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = @user_id AND uo.organisationunit_id = o.organisationUnit_id));
