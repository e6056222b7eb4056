-- sp_GetUsersForTrainingStatistics @current_user_id, @mandator_id, @trainingTitle_id, @includePull, @orgUnitIds, @targetGroupIds, @sortOrder, @cursorPos, @pattern1, @pattern2, @dateRangeStart, @dateRangeEnd, @recordsPerPage, @childManagersOnly, @recordsInDatabase OUTPUT: a page of the users (of
-- @mandator_id) with a status in the events of a title (starting from @dateRangeStart, up to @dateRangeEnd, when given), a row per user and event with
-- his status. Without @includePull only users an organizer booked (not those who booked themselves, USER_SELF_BOOKING). Only users whose name or login
-- matches @pattern1 / @pattern2 (LIKE, each when given), in @orgUnitIds (and the units below them unless @childManagersOnly) and in @targetGroupIds
-- (each when given), whom @current_user_id may see (fn_IsUserVisibleToUser). @sortOrder (BOUser.SortSpec): 0/1 last name, 2/3 first name, 4/5 login,
-- 8/9 email, 10/11 status, 12/13 status date, 16/17 division, 18/19 office; odd descending; recordsInDatabase: all matching
DROP TABLE IF EXISTS temp.usersForTrainingStatistics;

CREATE TEMP TABLE usersForTrainingStatistics AS
SELECT s.id AS status_id
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN v_Users u ON u.intUserCn = s.user_id
WHERE t.trainingTitle_id = @trainingTitle_id AND u.mandator_id = @mandator_id
    AND (@dateRangeStart IS NULL OR t.startDate >= @dateRangeStart)
    AND (@dateRangeEnd IS NULL OR t.startDate <= @dateRangeEnd)
    AND (ifnull(@includePull, 0) = 1 OR NOT EXISTS (SELECT 1 FROM tblUserTrainingStatus x WHERE x.user_id = s.user_id AND x.training_id = s.training_id
        AND x.actionCodeKey = 'USER_SELF_BOOKING'))
    AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
    AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2)
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = s.user_id
        AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
            UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id
        WHERE ut.UserCn = s.user_id))
    AND dbo.fn_IsUserVisibleToUser(s.user_id, @current_user_id) = 1;

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.usersForTrainingStatistics;

SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.division, u.office, u.mandator_id,
    s.training_id, i.title, t.startDate, t.endDate, s.statusCode, s.actionTime AS statusDate
FROM temp.usersForTrainingStatistics f JOIN tblUserTrainingStatus s ON s.id = f.status_id JOIN tblTrainings t ON t.id = s.training_id
JOIN tableUsers u ON u.intUserCn = s.user_id LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN CASE ifnull(@sortOrder, 0) / 2 WHEN 1 THEN u.firstname WHEN 2 THEN u.descUserCn WHEN 4 THEN c.email
        WHEN 5 THEN s.statusCode WHEN 6 THEN s.actionTime WHEN 8 THEN u.division WHEN 9 THEN u.office ELSE u.lastname END END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN CASE @sortOrder / 2 WHEN 1 THEN u.firstname WHEN 2 THEN u.descUserCn WHEN 4 THEN c.email
        WHEN 5 THEN s.statusCode WHEN 6 THEN s.actionTime WHEN 8 THEN u.division WHEN 9 THEN u.office ELSE u.lastname END END DESC,
    u.lastname, u.firstname, t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.usersForTrainingStatistics;
