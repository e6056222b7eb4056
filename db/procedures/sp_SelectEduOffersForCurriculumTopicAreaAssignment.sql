-- sp_SelectEduOffersForCurriculumTopicAreaAssignment @topicAreaId, @assignedEduOffers (typeGuidSortedList: id, place),
-- @mandatorId, @currentUserId, @hasFullItemRight: the mandator's education offers (not deleted) the user may see (all
-- with @hasFullItemRight, else those he owns, of a global right, or on which one of his organisation units has a right)
-- to assign to the curriculum topic area (AssignmentEntry): Id, Title, ItemType, IsAssigned (in @assignedEduOffers),
-- SortOrder (the place given there, else the one in the topic area @topicAreaId), IsReadOnly (he may not change it:
-- no full right, not his, no write right globally nor by his units); assigned first, in their order, then by title.
SELECT i.id AS Id, i.title AS Title, i.itemType_id AS ItemType,
       CAST(a."key" IS NOT NULL AS bit) AS IsAssigned,
       CAST(ifnull(a.value, te.sortOrder) AS int) AS SortOrder,
       CAST(NOT (ifnull(@hasFullItemRight, 0) = 1 OR i.owner_id = @currentUserId OR i.rightGlobal >= 2
                 OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                            WHERE p.item_id = i.id AND p.isTempVersion = 0 AND p.permission >= 2 AND uo.user_id = @currentUserId)) AS bit) AS IsReadOnly
FROM vItemsCurrent i
LEFT JOIN @assignedEduOffers a ON a."key" = i.id
LEFT JOIN tblTopicAreaEduOffers te ON te.topicArea_id = @topicAreaId AND te.eduOffer_id = i.id
WHERE i.itemType_id = 1000 AND i.mandator_id = @mandatorId AND i.deleted IS NULL
  AND (ifnull(@hasFullItemRight, 0) = 1 OR i.owner_id = @currentUserId OR i.rightGlobal > 0
       OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                  WHERE p.item_id = i.id AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @currentUserId))
ORDER BY CASE WHEN a."key" IS NULL THEN 1 ELSE 0 END, a.value, i.title;
