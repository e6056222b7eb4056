-- sp_GetCreditPointsDetailsIDDbase @pattern1, @pattern2, @vchTargetGroups (typeIntList), @organisationunit_ids
-- (typeGuidList), @cursorPos, @creditPointsLowerYellowStatusSingle, @creditPointsLowerYellowStatusMulti,
-- @childManagersOnly, @requestingUserId, @requestingUserCanSeeAllOus, @requestingUserMandatorId, @recordsInDatabase
-- OUTPUT, @recordsPerPage, @login, @qualification_id, @hasIddInitialQualification: the page (from row @cursorPos,
-- @recordsPerPage rows; all when NULL) of the IDD list: the users of the requesting user's mandator with their
-- education time in the qualification @qualification_id (all qualifications when NULL) in its latest period
-- (fn_GetCreditPoints: minimum, acquired, status), whether they have the IDD initial qualification; the users whose
-- login, first or last name is like @pattern1 (and @pattern2), login like @login, with @hasIddInitialQualification when
-- given, in one of the target groups and of the organisation units (and below them, unless @childManagersOnly) when
-- given, and, unless @requestingUserCanSeeAllOus, in a unit the requesting user is manager or delegate of or below it;
-- by last name. @recordsInDatabase: the number of all matching rows.
DROP TABLE IF EXISTS temp.iddUsers;
CREATE TEMP TABLE iddUsers AS
WITH RECURSIVE chosen(id) AS (
    SELECT id FROM @organisationunit_ids
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN chosen c ON ou.parent_id = c.id WHERE ifnull(@childManagersOnly, 0) = 0
)
SELECT u.intUserCn AS id, u.hasIddInitialQualification FROM v_Users u
WHERE u.mandator_id = @requestingUserMandatorId
  -- each search pattern given in the login or a name
  AND NOT EXISTS (SELECT 1 FROM (SELECT @pattern1 AS p UNION ALL SELECT @pattern2) x
                  WHERE x.p IS NOT NULL AND NOT (u.descUserCn LIKE x.p OR u.firstname LIKE x.p OR u.lastname LIKE x.p))
  AND (@login IS NULL OR u.descUserCn LIKE @login)
  AND (@hasIddInitialQualification IS NULL OR u.hasIddInitialQualification = @hasIddInitialQualification)
  AND (NOT EXISTS (SELECT 1 FROM @vchTargetGroups)
       OR EXISTS (SELECT 1 FROM tblUsersTargetGroups utg WHERE utg.UserCn = u.intUserCn AND utg.targetGroup_id IN (SELECT id FROM @vchTargetGroups)))
  AND (NOT EXISTS (SELECT 1 FROM chosen)
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn AND uo.organisationunit_id IN (SELECT id FROM chosen)))
  AND (ifnull(@requestingUserCanSeeAllOus, 0) = 1
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn
                  AND uo.organisationunit_id IN (SELECT id FROM fn_GetManagedOrganisationUnits(@requestingUserId, @requestingUserMandatorId, 0))));

DROP TABLE IF EXISTS temp.iddRows;
CREATE TEMP TABLE iddRows AS
SELECT c.*, i.hasIddInitialQualification
FROM fn_GetCreditPoints(@requestingUserMandatorId, @qualification_id, NULL, @creditPointsLowerYellowStatusSingle, @creditPointsLowerYellowStatusMulti) c
JOIN temp.iddUsers i ON i.id = c.user_id;

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.iddRows;

SELECT r.user_id, u.descUserCn, u.firstname AS vorname, u.lastname AS nachname, u.registernumber, u.employeeId,
    CAST(r.hasIddInitialQualification AS bit) AS hasIddInitialQualification, r.qualification_id,
    CAST(r.qualificationTitle AS nvarchar(255)) AS qualificationTitle, CAST(r.startDate AS datetime) AS startDate,
    CAST(r.endDate AS datetime) AS endDate, CAST(r.minTime AS int) AS minTime,
    CAST(r.acquiredEducationTime AS int) AS acquiredEducationTime, CAST(r.qualificationStatus AS int) AS qualificationStatus
FROM temp.iddRows r JOIN tableUsers u ON u.intUserCn = r.user_id
ORDER BY u.lastname, u.firstname, u.descUserCn, r.qualificationTitle
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.iddRows;
DROP TABLE temp.iddUsers;
