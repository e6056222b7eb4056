-- sp_GetItemStatistics @current_user_id, @mandator_id, @pattern1, @pattern2, @startDate, @endDate, @recordsPerPage, @cursorPos, @childManagersOnly, @isAuthorizedForAllTgsContent, @itemTypeId, @recordsInDatabase (in/out), @itemIds typeGuidList, @targetGroups typeIntList, @organisationUnits typeGuidList: per item of the mandator, how many users have a status in it and how many of them are in progress, passed or failed (the latest status of each user in the period); users only of the target groups and organisation units given (organisation units: with @childManagersOnly only the users assigned to them directly, else also those of the units below them), and only of the target groups the current user manages unless he may see the content of all
SELECT count(*) AS [@recordsInDatabase] FROM vItemsCurrent i
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL
  AND (@pattern1 IS NULL OR i.title LIKE @pattern1) AND (@pattern2 IS NULL OR i.title LIKE @pattern2)
  AND (@itemTypeId IS NULL OR i.itemType_id = @itemTypeId)
  AND (NOT EXISTS (SELECT 1 FROM @itemIds) OR i.id IN (SELECT id FROM @itemIds));
SELECT i.id AS item_id, i.title, i.itemType_id,
    CAST(count(s.user_id) AS int) AS usersCount,
    CAST(sum(CASE WHEN s.status = 1 THEN 1 ELSE 0 END) AS int) AS inProgressCount,
    CAST(sum(CASE WHEN s.status = 2 THEN 1 ELSE 0 END) AS int) AS passedCount,
    CAST(sum(CASE WHEN s.status = 3 THEN 1 ELSE 0 END) AS int) AS failedCount,
    CAST(max(s.statusDate) AS datetime) AS lastStatusDate
FROM vItemsCurrent i
LEFT JOIN (
    SELECT h.item_id, h.user_id, h.status, h.startDate AS statusDate
    FROM tblStatusUserItemHistory h
    JOIN v_Users u ON u.intUserCn = h.user_id AND u.mandator_id = @mandator_id
    WHERE (@startDate IS NULL OR h.startDate >= @startDate) AND (@endDate IS NULL OR h.startDate <= @endDate)
      AND NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.user_id = h.user_id AND n.item_id = h.item_id
          AND n.startDate > h.startDate AND (@endDate IS NULL OR n.startDate <= @endDate))
      AND (NOT EXISTS (SELECT 1 FROM @targetGroups) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroups t ON t.id = ut.targetGroup_id WHERE ut.UserCn = u.intUserCn))
      AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn
          AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @organisationUnits
              UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
      AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroupManagers m ON m.targetGroup_id = ut.targetGroup_id
          WHERE ut.UserCn = u.intUserCn AND m.user_id = @current_user_id))
) s ON s.item_id = i.id
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL
  AND (@pattern1 IS NULL OR i.title LIKE @pattern1) AND (@pattern2 IS NULL OR i.title LIKE @pattern2)
  AND (@itemTypeId IS NULL OR i.itemType_id = @itemTypeId)
  AND (NOT EXISTS (SELECT 1 FROM @itemIds) OR i.id IN (SELECT id FROM @itemIds))
GROUP BY i.id, i.title, i.itemType_id
ORDER BY i.title
LIMIT @recordsPerPage OFFSET ifnull(@cursorPos, 0);
