-- sp_GetTrainingEventUserList @mandator_id, @multiMandator, @training_id, @pattern1, @pattern2, @loginFilter, @divisionFilter, @emailFilter, @bookingFilter, @preconditionFilter, @attendanceFilter, @creditpointsFilter, @certificateFilter, @expectationFilter, @orgUnitIds, @targetGroupIds, @selectedUserIds, @bookingStatusCodes, @cursorPos, @maxRecords, @sortOrder, @orderBy, @skipOuTgFilter, @requestingUser_id, @requestingUser_securityId, @userNotes: a page of the users with a status in an event (booking status codes as BookingStatus numbers; each row with TotalCount), by last name (sortOrder 2: descending)
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.division, s.statusCode,
    CAST(substr(s.statusCode, 2, 2) AS int) AS statusCodeId, s.actionTime, s.organisationUnit_id, s.reason, s.expectations, s.note,
    COUNT(*) OVER () AS TotalCount
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE s.training_id = @training_id
    AND (ifnull(@multiMandator, 0) = 1 OR u.mandator_id = @mandator_id)
    AND (NOT EXISTS (SELECT 1 FROM @bookingStatusCodes) OR CAST(substr(s.statusCode, 2, 2) AS int) IN (SELECT id FROM @bookingStatusCodes))
    AND (NOT EXISTS (SELECT 1 FROM @selectedUserIds) OR s.user_id IN (SELECT id FROM @selectedUserIds))
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2)
    AND (@loginFilter IS NULL OR u.descUserCn LIKE '%' || @loginFilter || '%')
    AND (@divisionFilter IS NULL OR u.division = @divisionFilter)
    AND (ifnull(@emailFilter, 0) = 0 OR (@emailFilter = 1 AND c.email IS NOT NULL) OR (@emailFilter = 2 AND c.email IS NULL))
ORDER BY CASE WHEN @sortOrder = 2 THEN u.lastname END DESC, u.lastname, u.firstname
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;
