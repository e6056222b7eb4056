-- fn_GetOuWithMostSeatsAvailable(@user_id, @training_id): the organisation unit of the user with the most free seats in
-- the event (its seats less the users holding one of them: booked, invited, confirmed), as organisationUnit_id; no row
-- when no unit of his has a free seat there
SELECT fs.organisationUnit_id FROM (
    SELECT os.organisationUnit_id, os.seatCount - (SELECT COUNT(*) FROM vUserTrainingLastStatus bs
        WHERE bs.training_id = os.training_id AND bs.organisationUnit_id = os.organisationUnit_id
            AND bs.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS freeSeats
    FROM tblTrainingsOrgUnitSeats os
    WHERE os.training_id = @training_id
        AND os.organisationUnit_id IN (SELECT uo.organisationunit_id FROM tblUsersOrganisationUnits uo WHERE uo.user_id = @user_id)) fs
WHERE fs.freeSeats > 0 ORDER BY fs.freeSeats DESC LIMIT 1
