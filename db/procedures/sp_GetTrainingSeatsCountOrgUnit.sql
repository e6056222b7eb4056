-- sp_GetTrainingSeatsCountOrgUnit @mandator_id, @training_id, @trainingTitle_id, @user_id, @hasFunctionForAllMandators, @hasFunctionForAllOrgUnits, @multimandator: the seats of an event per organisation unit with the users booked on them
SELECT o.organisationUnit_id, o.training_id, o.seatCount, o.releasedSeatCount,
    (SELECT COUNT(*) FROM vUserTrainingLastStatus s WHERE s.training_id = o.training_id AND s.organisationUnit_id = o.organisationUnit_id
        AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS bookedUserCount
FROM tblTrainingsOrgUnitSeats o
WHERE o.training_id = @training_id;
