-- sp_GetTrainingEventsReservationUsersList @mandatorId, @pattern1, @pattern2, @trainingTitleId, @orgUnitIds, @targetGroupIds, @isReservedFilter, @orderBy, @sortOrder, @cursorPos, @maxRecords, @recordsInDatabase OUTPUT: a page of the users of the mandator who reserved a seat of a title (of the given title), by last name (sortOrder 2: descending)
SELECT COUNT(*) AS [@recordsInDatabase]
FROM tblTrainingTitleUserReservations r JOIN v_Users u ON u.intUserCn = r.user_id JOIN tblTrainingTitles tt ON tt.id = r.trainingTitle_id
WHERE u.mandator_id = @mandatorId AND (@trainingTitleId IS NULL OR r.trainingTitle_id = @trainingTitleId)
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2);
SELECT r.user_id, u.descUserCn AS logon, u.firstname, u.lastname, r.trainingTitle_id, i.title AS trainingTitle, r.created AS reservationDate
FROM tblTrainingTitleUserReservations r JOIN v_Users u ON u.intUserCn = r.user_id JOIN tblTrainingTitles tt ON tt.id = r.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE u.mandator_id = @mandatorId AND (@trainingTitleId IS NULL OR r.trainingTitle_id = @trainingTitleId)
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2)
ORDER BY CASE WHEN @sortOrder = 2 THEN u.lastname END DESC, u.lastname, u.firstname
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;
