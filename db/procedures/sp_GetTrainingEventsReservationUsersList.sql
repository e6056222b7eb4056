-- sp_GetTrainingEventsReservationUsersList @mandatorId, @pattern1, @pattern2, @trainingTitleId, @orgUnitIds, @targetGroupIds, @isReservedFilter, @orderBy, @sortOrder, @cursorPos, @maxRecords, @recordsInDatabase OUTPUT: a page of the users of the mandator who reserved a seat of a title (of the given title), only users of @orgUnitIds / @targetGroupIds when given,
-- with @isReservedFilter only the reservations still open (the user is not booked in an event of the title yet); by @orderBy ('logon', 'firstname', 'trainingtitle', 'reservationdate'; else last name; sortOrder 2: descending)
DROP TABLE IF EXISTS temp.reservationsFound;
CREATE TEMP TABLE reservationsFound AS
SELECT r.rowid AS rid
FROM tblTrainingTitleUserReservations r JOIN v_Users u ON u.intUserCn = r.user_id JOIN tblTrainingTitles tt ON tt.id = r.trainingTitle_id
WHERE u.mandator_id = @mandatorId AND (@trainingTitleId IS NULL OR r.trainingTitle_id = @trainingTitleId)
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2)
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN @orgUnitIds o ON o.id = uo.organisationunit_id WHERE uo.user_id = u.intUserCn))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
    AND (ifnull(@isReservedFilter, 0) = 0 OR NOT EXISTS (SELECT 1 FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
        WHERE s.user_id = r.user_id AND t.trainingTitle_id = r.trainingTitle_id
          AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.reservationsFound;

SELECT r.user_id, u.descUserCn AS logon, u.firstname, u.lastname, r.trainingTitle_id, i.title AS trainingTitle, r.created AS reservationDate
FROM tblTrainingTitleUserReservations r JOIN v_Users u ON u.intUserCn = r.user_id JOIN tblTrainingTitles tt ON tt.id = r.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE r.rowid IN (SELECT rid FROM temp.reservationsFound)
ORDER BY CASE WHEN @sortOrder = 2 THEN CASE @orderBy WHEN 'logon' THEN u.descUserCn WHEN 'firstname' THEN u.firstname WHEN 'trainingtitle' THEN i.title
        WHEN 'reservationdate' THEN r.created ELSE u.lastname END END DESC,
    CASE WHEN ifnull(@sortOrder, 1) <> 2 THEN CASE @orderBy WHEN 'logon' THEN u.descUserCn WHEN 'firstname' THEN u.firstname WHEN 'trainingtitle' THEN i.title
        WHEN 'reservationdate' THEN r.created ELSE u.lastname END END,
    u.lastname, u.firstname
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.reservationsFound;
