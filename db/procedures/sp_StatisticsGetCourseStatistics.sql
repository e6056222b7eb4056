-- sp_StatisticsGetCourseStatistics @current_user_id, @theme_id, @userId, @targetGroup_ids typeIntList, @orgUnitIds typeGuidList, @allUsersInZielgruppe, @onlyAverage, @courseAverage, @exercisesAverage: the SCOs of the theme's course structure (current committed version) with the SCORM results of the users (the user @userId, 0: all; of the target groups and organisation units given, with the units below; those the current user may see): how many users (with @allUsersInZielgruppe all of them, else those with data in the SCO), how many completed or passed it, their average score; without the rows when @onlyAverage is 1; then the average score of the course's SCOs and of its exercises, also set in @courseAverage and @exercisesAverage
DROP TABLE IF EXISTS temp.courseUsers;
CREATE TEMP TABLE courseUsers AS
SELECT u.intUserCn AS user_id FROM v_Users u
WHERE (ifnull(@userId, 0) = 0 OR u.intUserCn = @userId)
  AND u.mandator_id = (SELECT mandator_id FROM vItemsCurrent WHERE id = @theme_id)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroup_ids) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroup_ids t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds)))
  AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1;
DROP TABLE IF EXISTS temp.courseScos;
CREATE TEMP TABLE courseScos AS
SELECT s.id, s.parent_id, s.title, s.identifier, s.sortOrder, s.isExercise, s.isExam,
    (SELECT count(DISTINCT d.UserId) FROM tblSCORMData d JOIN courseUsers c ON c.user_id = d.UserId WHERE d.theme_id = s.theme_id AND d.RefID = s.identifier) AS usersWithData,
    (SELECT count(*) FROM tblSCORMData d JOIN courseUsers c ON c.user_id = d.UserId WHERE d.theme_id = s.theme_id AND d.RefID = s.identifier
        AND d.VariableName = 'cmi.core.lesson_status' AND d.Data IN ('passed', 'completed')) AS passedCount,
    (SELECT avg(CAST(d.Data AS float)) FROM tblSCORMData d JOIN courseUsers c ON c.user_id = d.UserId WHERE d.theme_id = s.theme_id AND d.RefID = s.identifier
        AND d.VariableName = 'cmi.core.score.raw' AND d.Data <> '') AS averageScore
FROM tblThemeStructures s
WHERE s.theme_id = @theme_id AND s.isTempVersion = 0 AND s.version = (SELECT max(version) FROM tblThemes WHERE id = @theme_id AND isTempVersion = 0);
SELECT CAST(avg(CASE WHEN isExercise = 0 THEN averageScore END) AS float) AS [@courseAverage], CAST(avg(CASE WHEN isExercise <> 0 THEN averageScore END) AS float) AS [@exercisesAverage] FROM courseScos;
SELECT CAST(id AS uniqueidentifier) AS id, CAST(parent_id AS uniqueidentifier) AS parent_id, title, identifier, isExercise, isExam,
    CAST(CASE WHEN ifnull(@allUsersInZielgruppe, 0) = 1 THEN (SELECT count(*) FROM courseUsers) ELSE usersWithData END AS int) AS usersCount,
    CAST(passedCount AS int) AS passedCount, CAST(averageScore AS float) AS averageScore
FROM courseScos WHERE ifnull(@onlyAverage, 0) = 0 ORDER BY sortOrder;
SELECT CAST(@courseAverage AS float) AS courseAverage, CAST(@exercisesAverage AS float) AS exercisesAverage;
