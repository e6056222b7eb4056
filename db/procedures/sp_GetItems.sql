-- sp_GetItems @mandator_id, @current_user_id, @trainingsMultiMandator, @pattern1, @pattern2, @itemType_id, @tagFilter,
-- @orderBy, @cursorPos, @recordsPerPage, @isExternalItem, @isDeletedItem, @isScorable, @isAvailableForEduCatalog,
-- @excludeEduOffer, @assignedItems (typeGuidList): one page of the mandator's items that @current_user_id may see
-- (he owns it, its global right is read or write, or an organisation unit of his has a right on it) and that match (title or tag like the
-- patterns), with the number of all matching items (TotalCount); @orderBy 'title', 'tag', 'created' or 'itemtype'.
SELECT i.id, i.version, i.mandator_id, i.itemType_id, t.name AS itemTypeName, i.title,
       ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.tag2, i.description, i.isExternal,
       i.educationTime, i.created, i.createdBy_user_id, i.versionCreated, i.owner_id AS OwnerId,
       i.rightGlobal AS RightGlobal, i.isAvailableForEduCatalog, i.isLinkGenerated, i.isInfoLinkGenerated, i.deleted,
       COUNT(*) OVER () AS TotalCount
FROM vItemsCurrent i
JOIN tblItemTypes t ON t.id = i.itemType_id
WHERE (i.mandator_id = @mandator_id OR (@trainingsMultiMandator = 1 AND i.itemType_id IN (2, 8)))
  AND (@itemType_id IS NULL OR i.itemType_id = @itemType_id)
  AND (ifnull(@pattern1, '') IN ('', '%') OR i.title LIKE @pattern1 OR i.tag LIKE @pattern1
       OR i.title LIKE ifnull(@pattern2, @pattern1) OR i.tag LIKE ifnull(@pattern2, @pattern1))
  AND (@tagFilter IS NULL OR i.tag LIKE @tagFilter)
  AND (@isExternalItem IS NULL OR i.isExternal = @isExternalItem)
  AND (ifnull(@isDeletedItem, 0) = 1 OR i.deleted IS NULL)
  AND (ifnull(@isScorable, 0) = 0 OR t.isScorable = 1)
  AND (ifnull(@isAvailableForEduCatalog, 0) = 0 OR i.isAvailableForEduCatalog = 1 OR i.itemType_id NOT IN (1000, 1001))
  AND (ifnull(@excludeEduOffer, 0) = 0 OR i.itemType_id <> 1000)
  AND (@current_user_id IS NULL OR i.owner_id = @current_user_id OR i.rightGlobal > 0
       OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                  WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @current_user_id))
  AND (NOT EXISTS (SELECT 1 FROM @assignedItems) OR i.id IN (SELECT id FROM @assignedItems))
ORDER BY CASE @orderBy WHEN 'tag' THEN i.tag WHEN 'created' THEN i.created WHEN 'itemtype' THEN i.itemType_id ELSE i.title END,
         i.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
