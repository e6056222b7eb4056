-- sp_StatsGetReCertificationOverview @mandator_id, @pattern1, @pattern2, @recordsPerPage, @cursorPos, @recordsInDatabase (in/out), @login, @item_id, @valid, @targetGroups typeIntList, @organisationUnits typeGuidList, @expiredYear, @childManagersOnly, @includeCurrentLevelManagers, @current_user_id, @isAuthorizedForAllTgsContent, @calendarYear, @availableCertificationTypes typeIntList: a page (from row @cursorPos, 1-based) of the recertifications of the mandator's users (tblStatusUserItemOverride) in items of the available certification types: user_id, login, names, item_id, title, certificationType, periodStart, expires (overrideDate), isValid, latest status; filtered by name (patterns), login, item, @valid (1 valid, 2 run out), the year it runs out in, the calendar year its period began in, target groups, organisation units (the units below too unless @childManagersOnly; the units' own managers only with @includeCurrentLevelManagers), only users of target groups the current user manages unless he may see all content; @recordsInDatabase: how many
DROP TABLE IF EXISTS temp.recertification;
CREATE TEMP TABLE recertification AS
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, i.id AS item_id, i.title, i.certificationType,
    o.periodStart, o.overrideDate AS expires, CAST(o.overrideDate IS NULL OR o.overrideDate >= getdate() AS bit) AS isValid,
    (SELECT l.status FROM vUserItemLastStatus l WHERE l.user_id = u.intUserCn AND l.item_id = i.id) AS status
FROM tblStatusUserItemOverride o
JOIN v_Users u ON u.intUserCn = o.user_id AND u.mandator_id = @mandator_id
JOIN vItemsCurrent i ON i.id = o.item_id AND i.certificationType IN (SELECT id FROM @availableCertificationTypes)
WHERE (@pattern1 IS NULL OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
  AND (@pattern2 IS NULL OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @pattern2 OR u.descUserCn LIKE @pattern2)
  AND (@login IS NULL OR u.descUserCn LIKE '%' || @login || '%') AND (@item_id IS NULL OR i.id = @item_id)
  AND (ifnull(@valid, 0) = 0 OR (@valid = 1 AND (o.overrideDate IS NULL OR o.overrideDate >= getdate())) OR (@valid = 2 AND o.overrideDate < getdate()))
  AND (@expiredYear IS NULL OR CAST(strftime('%Y', o.overrideDate) AS int) = @expiredYear)
  AND (@calendarYear IS NULL OR CAST(strftime('%Y', o.periodStart) AS int) = @calendarYear)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroups) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroups t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @organisationUnits) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)
        AND (uo.position = 0 OR b.depth > 0 OR ifnull(@includeCurrentLevelManagers, 0) = 1)))
  AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1);
SELECT count(*) AS [@recordsInDatabase] FROM recertification;
SELECT user_id, login, firstname, lastname, CAST(item_id AS uniqueidentifier) AS item_id, title, certificationType, CAST(periodStart AS datetime) AS periodStart,
    CAST(expires AS datetime) AS expires, CAST(isValid AS bit) AS isValid, status FROM recertification ORDER BY lastname, firstname, title LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
