-- sp_GetTrainingEventUserList @mandator_id, @multiMandator, @training_id, @pattern1, @pattern2, @loginFilter, @divisionFilter, @emailFilter, @bookingFilter, @preconditionFilter, @attendanceFilter, @creditpointsFilter, @certificateFilter, @expectationFilter, @orgUnitIds, @targetGroupIds, @selectedUserIds, @bookingStatusCodes, @cursorPos, @maxRecords, @sortOrder, @orderBy, @skipOuTgFilter, @requestingUser_id, @requestingUser_securityId, @userNotes: a page of the users with a status in an event (booking status codes as BookingStatus numbers; each row with TotalCount), by @orderBy ('firstname', 'logon', 'email', 'division', 'statuscode', 'actiontime'; else last name; sortOrder 2: descending).
-- Filters (0: all; BOTraining's filter enums): bookingFilter 1 without a booking, 2 booked, 3 booked but not invited; preconditionFilter 1 fulfilled, 2 not fulfilled
-- (the precondition items of the modules the event is in, passed: last status 2), 3 none there; attendanceFilter 1 presence, 2 online (hybridParticipation);
-- creditpointsFilter 1 received (participated, credited), 2 available (the event gives credit points, not received yet), 3 the event gives none, 4 not credited
-- (noCreditpoints); certificateFilter 1 received, 2 not received, 3 the event has no certificate; expectationFilter 1 given, 2 missing; userNotes 1 with a note, 2 without.
-- Unless @skipOuTgFilter: only users of @orgUnitIds / @targetGroupIds when given, and, when the requesting user's role (@requestingUser_securityId) is below
-- Administrator (90), only users in target groups @requestingUser_id owns or manages or in organisation units he is manager or delegate of.
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.division, s.statusCode,
    CAST(substr(s.statusCode, 2, 2) AS int) AS statusCodeId, s.actionTime, s.organisationUnit_id, s.reason, s.expectations, s.note,
    COUNT(*) OVER () AS TotalCount
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
JOIN tblTrainings t ON t.id = s.training_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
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
    AND (ifnull(@bookingFilter, 0) = 0
        OR (@bookingFilter = 1 AND s.statusCode NOT IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@bookingFilter = 2 AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@bookingFilter = 3 AND s.statusCode = 'S30_BOOKED'))
    AND (ifnull(@preconditionFilter, 0) = 0
        OR (@preconditionFilter = 3 AND NOT EXISTS (SELECT 1 FROM tblModuleItems e JOIN tblModuleItems p ON p.module_id = e.module_id AND p.isTempVersion = 0 AND p.isPrecondition <> 0
                WHERE e.item_id = t.id AND e.isTempVersion = 0))
        OR (@preconditionFilter = 1 AND EXISTS (SELECT 1 FROM tblModuleItems e JOIN tblModuleItems p ON p.module_id = e.module_id AND p.isTempVersion = 0 AND p.isPrecondition <> 0
                WHERE e.item_id = t.id AND e.isTempVersion = 0) AND NOT EXISTS (SELECT 1 FROM tblModuleItems e JOIN tblModuleItems p ON p.module_id = e.module_id AND p.isTempVersion = 0 AND p.isPrecondition <> 0
                WHERE e.item_id = t.id AND e.isTempVersion = 0 AND ifnull((SELECT h.status FROM tblStatusUserItemHistory h WHERE h.item_id = p.item_id AND h.user_id = u.intUserCn ORDER BY h.startDate DESC LIMIT 1), 0) <> 2))
        OR (@preconditionFilter = 2 AND EXISTS (SELECT 1 FROM tblModuleItems e JOIN tblModuleItems p ON p.module_id = e.module_id AND p.isTempVersion = 0 AND p.isPrecondition <> 0
                WHERE e.item_id = t.id AND e.isTempVersion = 0 AND ifnull((SELECT h.status FROM tblStatusUserItemHistory h WHERE h.item_id = p.item_id AND h.user_id = u.intUserCn ORDER BY h.startDate DESC LIMIT 1), 0) <> 2)))
    AND (ifnull(@attendanceFilter, 0) = 0 OR s.hybridParticipation = @attendanceFilter)
    AND (ifnull(@creditpointsFilter, 0) = 0
        OR (@creditpointsFilter = 1 AND ifnull(t.inheritCreditPoints, 0) = 1 AND s.noCreditpoints = 0 AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@creditpointsFilter = 2 AND ifnull(t.inheritCreditPoints, 0) = 1 AND s.noCreditpoints = 0 AND s.statusCode NOT IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
        OR (@creditpointsFilter = 3 AND ifnull(t.inheritCreditPoints, 0) = 0)
        OR (@creditpointsFilter = 4 AND s.noCreditpoints = 1))
    AND (ifnull(@certificateFilter, 0) = 0
        OR (@certificateFilter = 1 AND EXISTS (SELECT 1 FROM tblUserItemCertificate uc WHERE uc.user_id = u.intUserCn AND uc.item_id = t.id))
        OR (@certificateFilter = 2 AND i.certificate_id IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblUserItemCertificate uc WHERE uc.user_id = u.intUserCn AND uc.item_id = t.id))
        OR (@certificateFilter = 3 AND i.certificate_id IS NULL))
    AND (ifnull(@expectationFilter, 0) = 0 OR (@expectationFilter = 1) = (ifnull(s.expectations, '') <> ''))
    AND (ifnull(@userNotes, 0) = 0 OR (@userNotes = 1) = (ifnull(s.note, '') <> ''))
    AND (ifnull(@skipOuTgFilter, 0) = 1 OR (
        (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN @orgUnitIds o ON o.id = uo.organisationunit_id WHERE uo.user_id = u.intUserCn))
        AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
        AND (ifnull(@requestingUser_securityId, 0) >= 90
            OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn
                AND (tg.owner_id = @requestingUser_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @requestingUser_id)))
            OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = uo.organisationunit_id
                WHERE uo.user_id = u.intUserCn AND mo.user_id = @requestingUser_id AND mo.position IN (1, 2)))))
ORDER BY CASE WHEN @sortOrder = 2 THEN CASE @orderBy WHEN 'firstname' THEN u.firstname WHEN 'logon' THEN u.descUserCn WHEN 'email' THEN c.email
        WHEN 'division' THEN u.division WHEN 'statuscode' THEN s.statusCode WHEN 'actiontime' THEN s.actionTime ELSE u.lastname END END DESC,
    CASE WHEN ifnull(@sortOrder, 1) <> 2 THEN CASE @orderBy WHEN 'firstname' THEN u.firstname WHEN 'logon' THEN u.descUserCn WHEN 'email' THEN c.email
        WHEN 'division' THEN u.division WHEN 'statuscode' THEN s.statusCode WHEN 'actiontime' THEN s.actionTime ELSE u.lastname END END,
    u.lastname, u.firstname
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;
