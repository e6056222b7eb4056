-- sp_StatisticsGetUsersByZielgruppe @current_user_id, @mandator_id, @targetGroup1_id, @targetGroup2_id, @targetGroupList typeIntList, @orgUnitIds typeGuidList, @theme_id, @test_id, @module_id, @allWithData, @childManagersOnly: the mandator's users (of the target group 1 and of the target group 2 when given, of one of the listed target groups, of the organisation units given, the units below too unless @childManagersOnly; those the current user may see) who get the theme, the test or the module given (through their target groups' education offers or directly) or have data in it (all users when none is given): user_id, login, names, whether they have data in it (a status, or SCORM data of the theme), their latest status; with @allWithData only those with data
SELECT x.user_id, x.login, x.firstname, x.lastname, CAST(x.hasData AS bit) AS hasData, x.status FROM (
    SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
        EXISTS (SELECT 1 FROM tblStatusUserItemHistory h WHERE h.user_id = u.intUserCn AND h.item_id IN (@theme_id, @test_id, @module_id))
            OR EXISTS (SELECT 1 FROM tblSCORMData d WHERE d.UserId = u.intUserCn AND d.theme_id = @theme_id) AS hasData,
        u.intUserCn IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id IN (@theme_id, @test_id) OR module_id = @module_id
            UNION SELECT user_id FROM tblUserItemAssignments WHERE item_id IN (@theme_id, @test_id, @module_id)) AS getsIt,
        (SELECT l.status FROM vUserItemLastStatus l WHERE l.user_id = u.intUserCn AND l.item_id = coalesce(@theme_id, @test_id, @module_id)) AS status
    FROM v_Users u
    WHERE u.mandator_id = @mandator_id
      AND (@targetGroup1_id IS NULL OR u.intUserCn IN (SELECT UserCn FROM tblUsersTargetGroups WHERE targetGroup_id = @targetGroup1_id))
      AND (@targetGroup2_id IS NULL OR u.intUserCn IN (SELECT UserCn FROM tblUsersTargetGroups WHERE targetGroup_id = @targetGroup2_id))
      AND (NOT EXISTS (SELECT 1 FROM @targetGroupList) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupList t ON t.id = ut.targetGroup_id))
      AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
          WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
      AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1
) x
WHERE (coalesce(@theme_id, @test_id, @module_id) IS NULL OR x.getsIt OR x.hasData) AND (ifnull(@allWithData, 0) = 0 OR x.hasData)
ORDER BY x.lastname, x.firstname;
