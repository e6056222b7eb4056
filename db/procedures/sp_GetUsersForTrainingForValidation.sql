-- sp_GetUsersForTrainingForValidation @training_id, @userIds, @multimandator: the given users (of the event's mandator, or all with multimandator) with their booking status in the event: in a closed event the booked ones S83_CLOSED (participation to be confirmed), else their last action's status, else whether a seat or the waiting list is free (S20_BOOKABLE, S68_HAS_WAITLIST, S70_FULL); bookingOrganisationUnit_id is the organisation unit that gives the seat (the one with seats in the event, else the organizer)
SELECT u.intUserCn AS user_id, c.email, u.descUserCn AS logon, u.firstname, u.lastname, c.phone,
    CASE WHEN t.isClosed = 1 AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT') THEN 'S83_CLOSED'
        WHEN s.statusCode IS NOT NULL AND s.statusCode <> 'S20_BOOKABLE' THEN s.statusCode
        WHEN t.isCancelled = 1 THEN 'S65_TRAINING_CANCELLED'
        WHEN t.isClosed = 1 THEN 'S83_CLOSED'
        WHEN seats.seatCount IS NULL OR seats.bookedUserCount < seats.seatCount THEN 'S20_BOOKABLE'
        WHEN ifnull(t.maxWaitList, 0) > seats.waitingCount THEN 'S68_HAS_WAITLIST'
        ELSE 'S70_FULL' END AS statusCode,
    NULL AS certificate_id, u.mandator_id, u.language_id AS Language_ID,
    (SELECT b.ou FROM (
        SELECT x.organisationUnit_id AS ou, 0 AS k, 0 AS seats FROM tblUserTrainingStatus x
            WHERE x.id = s.id AND x.organisationUnit_id IS NOT NULL
        UNION ALL SELECT o.organisationUnit_id, 1, o.seatCount FROM tblTrainingsOrgUnitSeats o WHERE o.training_id = t.id
        UNION ALL SELECT t.organizer_id, 2, 0) b
     WHERE b.ou IS NOT NULL ORDER BY b.k, b.seats DESC LIMIT 1) AS bookingOrganisationUnit_id
FROM @userIds ids
JOIN v_Users u ON u.intUserCn = ids.id
JOIN tblTrainings t ON t.id = @training_id
JOIN vTrainingSeats seats ON seats.training_id = t.id
LEFT JOIN vUserTrainingLastStatus s ON s.training_id = t.id AND s.user_id = u.intUserCn
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE ifnull(@multimandator, 0) = 1 OR u.mandator_id = t.mandator_id
ORDER BY u.intUserCn;
