-- sp_GetCreditPointsDetailsForAdmin @pattern1, @pattern2, @vchTargetGroups (typeIntList), @organisationunit_ids
-- (typeGuidList), @cursorPos, @recordsInDatabase OUTPUT, @creditPointsLowerYellowStatusSingle,
-- @creditPointsLowerYellowStatusMulti, @recordsPerPage, @current_user_id, @mandator_id, @login, @division, @office,
-- @registerNumber, @qualificationStatus, @qualification_id, @qualificationPeriodYear, @sortOrder, @filterUserStatus,
-- @childManagersOnly: a page (from row @cursorPos, @recordsPerPage rows; all when NULL) of the credit points of users
-- in their qualifications (fn_GetCreditPoints: period of the year @qualificationPeriodYear or the latest, minimum,
-- acquired education time, status with the yellow percentages given): users of the mandator (that of the current user
-- when NULL) whose login, first or last name is like @pattern1 (and @pattern2), login, division, office and register
-- number like the values given, of the user status @filterUserStatus, in one of the target groups and of the
-- organisation units (and the units below them, unless @childManagersOnly) when given, and, unless the current user's
-- role has FcnIsAuthorizedForAllTGs (257), in a target group he owns or manages; only rows of the status
-- @qualificationStatus when given. Sorted by @sortOrder (BOUser.SortSpec: last name, first name, login, status code;
-- ascending/descending). @recordsInDatabase: the number of all matching rows.

DROP TABLE IF EXISTS temp.cpUsers;
CREATE TEMP TABLE cpUsers AS
WITH RECURSIVE units(id) AS (
    SELECT id FROM @organisationunit_ids
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN units b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0
)
SELECT u.intUserCn AS id FROM v_Users u
WHERE u.mandator_id = ifnull(@mandator_id, (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id))
  AND (@pattern1 IS NULL OR u.descUserCn LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.lastname LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.descUserCn LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.lastname LIKE @pattern2)
  AND (@login IS NULL OR u.descUserCn LIKE @login) AND (@division IS NULL OR u.division LIKE @division)
  AND (@office IS NULL OR u.office LIKE @office) AND (@registerNumber IS NULL OR u.registernumber LIKE @registerNumber)
  AND (@filterUserStatus IS NULL OR u.userStatus = @filterUserStatus)
  AND (NOT EXISTS (SELECT 1 FROM @vchTargetGroups)
       OR u.intUserCn IN (SELECT utg.UserCn FROM tblUsersTargetGroups utg JOIN @vchTargetGroups t ON t.id = utg.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM units) OR u.intUserCn IN (SELECT user_id FROM tblUsersOrganisationUnits WHERE organisationunit_id IN (SELECT id FROM units)))
  AND (u.intUserCn IN (SELECT utg.UserCn FROM tblUsersTargetGroups utg JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
                       WHERE tg.owner_id = @current_user_id OR tg.id IN (SELECT targetGroup_id FROM tblTargetGroupManagers WHERE user_id = @current_user_id))
       OR EXISTS (SELECT 1 FROM tableUsers a JOIN tblRolesFunctions rf ON rf.mandator_id = a.mandator_id AND rf.role_id = a.securityId
                  WHERE a.intUserCn = @current_user_id AND rf.function_id = 257));

DROP TABLE IF EXISTS temp.cpRows;
CREATE TEMP TABLE cpRows AS
SELECT c.* FROM fn_GetCreditPoints(ifnull(@mandator_id, (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id)),
    @qualification_id, @qualificationPeriodYear, @creditPointsLowerYellowStatusSingle, @creditPointsLowerYellowStatusMulti) c
WHERE c.user_id IN (SELECT id FROM temp.cpUsers) AND (@qualificationStatus IS NULL OR c.qualificationStatus = @qualificationStatus);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.cpRows;

SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname AS vorname, u.lastname AS nachname, u.division, u.office, u.registernumber,
    c.qualification_id, CAST(c.qualificationTitle AS nvarchar(255)) AS qualificationTitle, c.qualificationPeriod_id,
    CAST(c.startDate AS datetime) AS startDate, CAST(c.endDate AS datetime) AS endDate, CAST(c.periodYear AS int) AS periodYear,
    CAST(c.minTime AS int) AS minTime, CAST(c.acquiredEducationTime AS int) AS acquiredEducationTime, CAST(c.qualificationStatus AS int) AS qualificationStatus
FROM temp.cpRows c JOIN tableUsers u ON u.intUserCn = c.user_id
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) IN (0, -1) THEN u.lastname END ASC, CASE WHEN @sortOrder = 1 THEN u.lastname END DESC,
    CASE WHEN @sortOrder = 2 THEN u.firstname END ASC, CASE WHEN @sortOrder = 3 THEN u.firstname END DESC,
    CASE WHEN @sortOrder = 4 THEN u.descUserCn END ASC, CASE WHEN @sortOrder = 5 THEN u.descUserCn END DESC,
    CASE WHEN @sortOrder = 10 THEN c.qualificationStatus END ASC, CASE WHEN @sortOrder = 11 THEN c.qualificationStatus END DESC,
    u.lastname, u.firstname, c.qualificationTitle
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.cpRows;
DROP TABLE temp.cpUsers;
