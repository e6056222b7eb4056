-- sp_GetItemStatisticsDetails @current_user_id, @mandator_id, @targetGroups typeIntList, @organisationUnits typeGuidList, @isAuthorizedForAllTgsContent, @itemId, @login, @startDate, @endDate, @childManagersOnly, @requestingUserCanSeeAllOus, @globalSearchPattern1, @globalSearchPattern2, @status, @recordsPerPage, @cursorPos, @recordsInDatabase (in/out), @certificateFilter, @sortOrder: a page (from row @cursorPos, 1-based) of the mandator's users who get the item (through their target groups' education offers or directly) or have a status in it: user_id, login, names, email, division, their latest status in the period (0 none), its date and score, whether they hold its certificate; filtered by login, name (patterns), @status (-1 all, 0 untouched, 1 in progress, 2 passed, 3 failed), @certificateFilter (1 received, 2 not received, 3 the item has none, 4 not received or none), target groups, organisation units (the units below too unless @childManagersOnly), only users of units the current user manages (and below) unless he may see all units, only users of target groups he manages unless he may see all content; ordered by BOUser.SortSpec; @recordsInDatabase: how many
DROP TABLE IF EXISTS temp.itemUsers;
CREATE TEMP TABLE itemUsers AS
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, c.email, u.division, u.office, u.mandator_id,
    ifnull(h.status, 0) AS status, h.startDate AS statusDate, h.score,
    CAST(EXISTS (SELECT 1 FROM tblUserItemCertificate ce WHERE ce.user_id = u.intUserCn AND ce.item_id = i.id) AS bit) AS hasCertificate, i.certificate_id
FROM vItemsCurrent i
JOIN v_Users u ON u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN (SELECT l.* FROM tblStatusUserItemHistory l WHERE l.item_id = @itemId AND (@startDate IS NULL OR l.startDate >= @startDate) AND (@endDate IS NULL OR l.startDate <= @endDate)
    AND NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.user_id = l.user_id AND n.item_id = l.item_id AND (@endDate IS NULL OR n.startDate <= @endDate)
        AND (n.startDate > l.startDate OR (n.startDate = l.startDate AND n.id > l.id)))) h ON h.user_id = u.intUserCn
WHERE i.id = @itemId
  AND (u.intUserCn IN (SELECT user_id FROM vUserEduOfferItems WHERE item_id = @itemId UNION SELECT user_id FROM tblUserItemAssignments WHERE item_id = @itemId
      UNION SELECT user_id FROM tblStatusUserItemHistory WHERE item_id = @itemId))
  AND (@login IS NULL OR u.descUserCn LIKE '%' || @login || '%')
  AND (@globalSearchPattern1 IS NULL OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @globalSearchPattern1 OR u.descUserCn LIKE @globalSearchPattern1)
  AND (@globalSearchPattern2 IS NULL OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE @globalSearchPattern2 OR u.descUserCn LIKE @globalSearchPattern2)
  AND (NOT EXISTS (SELECT 1 FROM @targetGroups) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroups t ON t.id = ut.targetGroup_id))
  AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      WHERE b.ancestor_id IN (SELECT id FROM @organisationUnits) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
  AND (ifnull(@requestingUserCanSeeAllOus, 1) = 1 OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
      JOIN tblUsersOrganisationUnits mgr ON mgr.organisationunit_id = b.ancestor_id AND mgr.position IN (1, 2) WHERE mgr.user_id = @current_user_id))
  AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1);
DELETE FROM itemUsers WHERE NOT (ifnull(@status, -1) = -1 OR status = @status)
    OR NOT (@certificateFilter IS NULL OR (@certificateFilter = 1 AND hasCertificate = 1) OR (@certificateFilter = 2 AND certificate_id IS NOT NULL AND hasCertificate = 0)
        OR (@certificateFilter = 3 AND certificate_id IS NULL) OR (@certificateFilter = 4 AND hasCertificate = 0));
SELECT count(*) AS [@recordsInDatabase] FROM itemUsers;
SELECT user_id, login, firstname, lastname, email, division, office, status, CAST(statusDate AS datetime) AS statusDate, CAST(score AS decimal(5, 2)) AS score, CAST(hasCertificate AS bit) AS hasCertificate
FROM (SELECT *, CASE ifnull(@sortOrder, 0) / 2 WHEN 1 THEN firstname WHEN 2 THEN login WHEN 3 THEN mandator_id WHEN 4 THEN email WHEN 5 THEN status
        WHEN 6 THEN statusDate WHEN 8 THEN division WHEN 9 THEN office ELSE lastname END AS sortKey FROM itemUsers) t
ORDER BY CASE WHEN ifnull(@sortOrder, 0) % 2 = 0 THEN sortKey END, CASE WHEN @sortOrder % 2 = 1 THEN sortKey END DESC, lastname, firstname, user_id
LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
