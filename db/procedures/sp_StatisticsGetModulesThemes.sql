-- sp_StatisticsGetModulesThemes @current_user_id, @mandator_id, @user_id, @targetGroupList typeIntList, @orgUnitIds typeGuidList, @usersCount (in/out), @allUsersInZielgruppe, @childManagersOnly, @isAuthorizedForAllTgsContent: the modules and their themes that the mandator's users (the user given; of the target groups and organisation units given, the units below too unless @childManagersOnly; only those of target groups the current user manages unless he may see all content) get through their target groups' education offers: module_id, moduleTitle, theme_id, themeTitle, how many of the users get it, began it and passed it; @usersCount: how many users (with @allUsersInZielgruppe all of them, else those with a status in one of the themes)
DROP TABLE IF EXISTS temp.modulesThemes;
CREATE TEMP TABLE modulesThemes AS
SELECT DISTINCT s.user_id, s.module_id, s.item_id, s.status
FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
JOIN vItemsCurrent t ON t.id = s.item_id AND t.itemType_id = 1
WHERE (@user_id IS NULL OR u.intUserCn = @user_id)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroupList) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroupList g ON g.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @orgUnitIds) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1);
SELECT count(DISTINCT user_id) AS [@usersCount] FROM modulesThemes WHERE ifnull(@allUsersInZielgruppe, 0) = 1 OR status IS NOT NULL;
SELECT m.id AS module_id, m.title AS moduleTitle, t.id AS theme_id, t.title AS themeTitle, CAST(count(DISTINCT x.user_id) AS int) AS usersCount,
    CAST(count(DISTINCT CASE WHEN x.status IS NOT NULL THEN x.user_id END) AS int) AS startedCount,
    CAST(count(DISTINCT CASE WHEN x.status = 2 THEN x.user_id END) AS int) AS passedCount
FROM modulesThemes x JOIN vItemsCurrent m ON m.id = x.module_id JOIN vItemsCurrent t ON t.id = x.item_id
GROUP BY m.id, m.title, t.id, t.title
ORDER BY m.title, t.title;
