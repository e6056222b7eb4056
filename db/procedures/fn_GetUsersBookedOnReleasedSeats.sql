-- fn_GetUsersBookedOnReleasedSeats(@training_id, @requestingUser_id, @requestingUserCanSeeAllOus): the users holding a
-- seat of an event (booked, invited, confirmed) beyond the seats of the organisation unit they are booked on (booked on
-- it later than its seats allow), while units released seats of the event: user_id and the user's organisation units
-- (organisationUnit_ids, comma-separated); only those @requestingUser_id may see (fn_IsUserVisibleToUser) unless
-- @requestingUserCanSeeAllOus
SELECT CAST(rb.user_id AS int) AS user_id, CAST((SELECT group_concat(DISTINCT ru.organisationunit_id) FROM tblUsersOrganisationUnits ru
    WHERE ru.user_id = rb.user_id) AS nvarchar) AS organisationUnit_ids
FROM (SELECT rs.user_id, rs.organisationUnit_id, ROW_NUMBER() OVER (PARTITION BY rs.organisationUnit_id ORDER BY rs.id) AS place
    FROM vUserTrainingLastStatus rs WHERE rs.training_id = @training_id AND rs.organisationUnit_id IS NOT NULL
        AND rs.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) rb
LEFT JOIN tblTrainingsOrgUnitSeats ro ON ro.training_id = @training_id AND ro.organisationUnit_id = rb.organisationUnit_id
WHERE rb.place > ifnull(ro.seatCount, 0)
    AND EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats rr WHERE rr.training_id = @training_id AND rr.releasedSeatCount > 0)
    AND (@requestingUserCanSeeAllOus = 1 OR fn_IsUserVisibleToUser(rb.user_id, @requestingUser_id) = 1)
ORDER BY rb.user_id
