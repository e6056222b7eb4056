-- sp_GetUsersForTraining @current_user_id, @mandator_id, @multiMandator, @pattern1, @pattern2, @activeParticipants, @allPotentialParticipants, @onlyPassed, @onlyWithFeedback, @orgUnitIds, @sortOrder, @training_id, @hotel_id, @addByTitle, @userNameIgnore, @userName, @logonNameIgnore, @logonName, @divisionIgnore, @division, @officeIgnore, @office, @targetGroup_id, @targetGroupIds, @isAuthorizedForAllTgsContent, @cursorPos, @maxRecords, @childManagersOnly, @maxRecordsInDatabase OUTPUT: a page of the users of an event's participant list (of @mandator_id unless @multiMandator) with their
-- status there (statusCode, statusDate; actionclass_id: 20 booked, 30 invited, 60 invitation confirmed, 70 took part, 40 cancelled, 50 the event was
-- cancelled, 10 waiting, 0 no booking). @allPotentialParticipants 1: the users who could still be added (no seat: no status, waiting, cancelled; not the
-- mandator's script and system users; with @addByTitle only those who reserved a seat of the event's title); else the users with a status in the event, with @activeParticipants only those
-- holding a seat, with @onlyPassed only those who took part, with @onlyWithFeedback only those who gave feedback. Further filters (each when given): the
-- users of the hotel @hotel_id in the event; @userName (names) or @logonName (login) unless ignored, either matching; @pattern1 / @pattern2 (name or
-- login); @division, @office unless ignored; in the target group @targetGroup_id; in @targetGroupIds unless @isAuthorizedForAllTgsContent; in
-- @orgUnitIds (and the units below unless @childManagersOnly); users @current_user_id may see (fn_IsUserVisibleToUser). @sortOrder (BOUser.SortSpec):
-- 0/1 last name, 2/3 first name, 4/5 login, 6/7 mandator, 8/9 email, 10/11 status, 12/13 status date, 16/17 division, 18/19 office; odd descending;
-- maxRecordsInDatabase: all matching
DROP TABLE IF EXISTS temp.usersForTraining;

CREATE TEMP TABLE usersForTraining AS
SELECT u.intUserCn AS user_id, s.id AS status_id
FROM v_Users u JOIN tblTrainings t ON t.id = @training_id
LEFT JOIN vUserTrainingLastStatus s ON s.training_id = t.id AND s.user_id = u.intUserCn
WHERE (ifnull(@multiMandator, 0) = 1 OR u.mandator_id = @mandator_id)
    AND (CASE WHEN ifnull(@allPotentialParticipants, 0) = 1
        THEN (s.id IS NULL OR s.statusCode IN ('S20_BOOKABLE', 'S27_IS_WAITING', 'S60_CANCELLED')) AND u.userType IS NULL
            AND (ifnull(@addByTitle, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingTitleUserReservations r WHERE r.trainingTitle_id = t.trainingTitle_id
                AND r.user_id = u.intUserCn))
        ELSE s.id IS NOT NULL
            AND (ifnull(@activeParticipants, 0) = 0 OR s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT',
                'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
            AND (ifnull(@onlyPassed, 0) = 0 OR s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
            AND (ifnull(@onlyWithFeedback, 0) = 0 OR EXISTS (SELECT 1 FROM tblTrainingFeedback f WHERE f.training_id = t.id AND f.user_id = u.intUserCn
                AND f.finished IS NOT NULL)) END)
    AND (@hotel_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsHotelsUsers hu WHERE hu.training_id = t.id AND hu.hotel_id = @hotel_id AND hu.user_id = u.intUserCn))
    AND ((ifnull(@userNameIgnore, 0) = 1 OR @userName IS NULL) AND (ifnull(@logonNameIgnore, 0) = 1 OR @logonName IS NULL)
        OR (ifnull(@userNameIgnore, 0) = 0 AND (u.lastname LIKE @userName OR u.firstname LIKE @userName
            OR trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) LIKE @userName))
        OR (ifnull(@logonNameIgnore, 0) = 0 AND u.descUserCn LIKE @logonName))
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2)
    AND (ifnull(@divisionIgnore, 0) = 1 OR @division IS NULL OR u.division LIKE @division)
    AND (ifnull(@officeIgnore, 0) = 1 OR @office IS NULL OR u.office LIKE @office)
    AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn AND ut.targetGroup_id = @targetGroup_id))
    AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR NOT EXISTS (SELECT 1 FROM @targetGroupIds)
        OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn
        AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
            UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
    AND dbo.fn_IsUserVisibleToUser(u.intUserCn, @current_user_id) = 1;

SELECT COUNT(*) AS [@maxRecordsInDatabase] FROM temp.usersForTraining;

SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, u.employeeId, u.blocked, u.registernumber, u.mandator_id,
    m.name AS mandator, m.name AS mandator_name, u.division, u.office, u.companyAD, u.birthday, c.email, s.statusCode, s.actionTime AS statusDate,
    s.organisationUnit_id, s.reason, s.expectations,
    CAST(ifnull(s.actionclass_id, CASE WHEN s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED') THEN 70
        WHEN s.statusCode = 'S60_CANCELLED' THEN 40 WHEN s.statusCode = 'S65_TRAINING_CANCELLED' THEN 50 WHEN s.statusCode = 'S27_IS_WAITING' THEN 10
        ELSE 0 END) AS int) AS actionclass_id
FROM temp.usersForTraining f JOIN tableUsers u ON u.intUserCn = f.user_id JOIN tableMandators m ON m.id = u.mandator_id
LEFT JOIN tblUserTrainingStatus s ON s.id = f.status_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN CASE ifnull(@sortOrder, 0) / 2 WHEN 1 THEN u.firstname WHEN 2 THEN u.descUserCn WHEN 3 THEN m.name
        WHEN 4 THEN c.email WHEN 5 THEN s.statusCode WHEN 6 THEN s.actionTime WHEN 8 THEN u.division WHEN 9 THEN u.office ELSE u.lastname END END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN CASE @sortOrder / 2 WHEN 1 THEN u.firstname WHEN 2 THEN u.descUserCn WHEN 3 THEN m.name
        WHEN 4 THEN c.email WHEN 5 THEN s.statusCode WHEN 6 THEN s.actionTime WHEN 8 THEN u.division WHEN 9 THEN u.office ELSE u.lastname END END DESC,
    u.lastname, u.firstname
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersForTraining;
