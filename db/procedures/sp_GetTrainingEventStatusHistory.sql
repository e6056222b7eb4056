-- sp_GetTrainingEventStatusHistory @mandator_id, @multiMandator, @user_id, @training_id, @searchText, @bookingStatusCodes, @cursorPos, @sortOrder, @creditpointsFilter, @loginFilter, @statusDateFilter, @reasonFilter, @maxRecords, @orderBy: a page of the booking history of an event: every training
-- action of its users (of @mandator_id unless @multiMandator; @user_id > 0: of that user only), each row with TotalCount. Filters (each when given):
-- @searchText a part of the user's name or login, @loginFilter a part of the login, @bookingStatusCodes the statuses (BookingStatus numbers),
-- @statusDateFilter the day of the action, @reasonFilter a part of the reason, @creditpointsFilter (BOTraining.CreditpointsFilterValues: 1 received,
-- 2 available, 3 the event gives none, 4 not credited). By @orderBy ('firstname', 'lastname', 'logon', 'statuscode', 'reason', 'actionby'; else the
-- action time), @sortOrder 2 descending
SELECT s.id, s.identifier, s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, s.actionCodeKey, s.statusCode,
    CAST(substr(s.statusCode, 2, 2) AS int) AS statusCodeId, s.actionTime, s.actionBy_user_id,
    trim(ifnull(b.firstname, '') || ' ' || ifnull(b.lastname, '')) AS actionBy, s.reason, s.noCreditpoints, s.organisationUnit_id,
    CAST(COUNT(*) OVER () AS int) AS TotalCount
FROM tblUserTrainingStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN tableUsers u ON u.intUserCn = s.user_id
LEFT JOIN tableUsers b ON b.intUserCn = s.actionBy_user_id
WHERE s.training_id = @training_id
    AND (ifnull(@multiMandator, 0) = 1 OR u.mandator_id = @mandator_id)
    AND (ifnull(@user_id, 0) <= 0 OR s.user_id = @user_id)
    AND (@searchText IS NULL OR u.lastname LIKE '%' || @searchText || '%' OR u.firstname LIKE '%' || @searchText || '%'
        OR u.descUserCn LIKE '%' || @searchText || '%')
    AND (@loginFilter IS NULL OR u.descUserCn LIKE '%' || @loginFilter || '%')
    AND (NOT EXISTS (SELECT 1 FROM @bookingStatusCodes) OR CAST(substr(s.statusCode, 2, 2) AS int) IN (SELECT id FROM @bookingStatusCodes))
    AND (@statusDateFilter IS NULL OR date(s.actionTime) = date(@statusDateFilter))
    AND (@reasonFilter IS NULL OR s.reason LIKE '%' || @reasonFilter || '%')
    AND (ifnull(@creditpointsFilter, 0) = 0
        OR (@creditpointsFilter = 1 AND ifnull(t.inheritCreditPoints, 0) = 1 AND s.noCreditpoints = 0 AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@creditpointsFilter = 2 AND ifnull(t.inheritCreditPoints, 0) = 1 AND s.noCreditpoints = 0 AND s.statusCode NOT IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@creditpointsFilter = 3 AND ifnull(t.inheritCreditPoints, 0) = 0)
        OR (@creditpointsFilter = 4 AND s.noCreditpoints = 1))
ORDER BY CASE WHEN @sortOrder = 2 THEN CASE @orderBy WHEN 'firstname' THEN u.firstname WHEN 'lastname' THEN u.lastname WHEN 'logon' THEN u.descUserCn
        WHEN 'statuscode' THEN s.statusCode WHEN 'reason' THEN s.reason WHEN 'actionby' THEN b.lastname ELSE s.actionTime END END DESC,
    CASE WHEN ifnull(@sortOrder, 1) <> 2 THEN CASE @orderBy WHEN 'firstname' THEN u.firstname WHEN 'lastname' THEN u.lastname WHEN 'logon' THEN u.descUserCn
        WHEN 'statuscode' THEN s.statusCode WHEN 'reason' THEN s.reason WHEN 'actionby' THEN b.lastname ELSE s.actionTime END END,
    s.id
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;
