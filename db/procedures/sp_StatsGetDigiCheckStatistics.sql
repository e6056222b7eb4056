-- sp_StatsGetDigiCheckStatistics @current_user_id, @mandatorId, @organisationUnitIds typeGuidList, @ignoreOrganisationUnits, @childManagersOnly, @targetGroupIds typeIntList, @isAuthorizedForAllTgsContent, @themeId: the results of the digital check (a theme) per SCO of its course structure (current committed version) over the mandator's users (of the target groups given; of the organisation units given, the units below too unless @childManagersOnly, unless @ignoreOrganisationUnits; only those of target groups the current user manages unless he may see all content): how many users have data in it, how many completed or passed it, their average score
SELECT s.id, s.title, s.identifier, s.sortOrder,
    CAST(count(DISTINCT d.UserId) AS int) AS usersCount,
    CAST(count(DISTINCT CASE WHEN d.VariableName = 'cmi.core.lesson_status' AND d.Data IN ('passed', 'completed') THEN d.UserId END) AS int) AS passedCount,
    CAST(avg(CASE WHEN d.VariableName = 'cmi.core.score.raw' AND d.Data <> '' THEN CAST(d.Data AS float) END) AS float) AS averageScore
FROM tblThemeStructures s
LEFT JOIN (SELECT d.* FROM tblSCORMData d JOIN v_Users u ON u.intUserCn = d.UserId AND u.mandator_id = @mandatorId
    WHERE d.theme_id = @themeId
      AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupIds t ON t.id = ut.targetGroup_id))
      AND (ifnull(@ignoreOrganisationUnits, 0) = 1 OR NOT EXISTS (SELECT 1 FROM @organisationUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo
          JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id WHERE b.ancestor_id IN (SELECT id FROM @organisationUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
      AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1)) d
    ON d.RefID = s.identifier
WHERE s.theme_id = @themeId AND s.isTempVersion = 0 AND s.version = (SELECT max(version) FROM tblThemes WHERE id = @themeId AND isTempVersion = 0)
GROUP BY s.id, s.title, s.identifier, s.sortOrder
ORDER BY s.sortOrder;
