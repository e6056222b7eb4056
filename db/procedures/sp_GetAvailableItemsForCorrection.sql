-- sp_GetAvailableItemsForCorrection @mandator_id, @trainingsMultiMandator, @pattern1, @pattern2, @internalItemTypes typeIntList,
-- @externalItemTypes typeIntList, @tagFilter, @orderBy, @cursorPos, @recordsPerPage, @isDeletedItem, @isScorable,
-- @isAvailableForEduCatalog, @excludeEduOffer: one page (from row @cursorPos, 1-based) of the mandator's items whose
-- users' statuses may be corrected: Veldabex items of the internal types and external items of the external types
-- (trainings and training titles of all mandators with @trainingsMultiMandator), title or tag like the patterns, with
-- the number of all matching items (TotalCount); filters and @orderBy ('title', 'tag', 'created', 'itemtype') as sp_GetItems.
SELECT i.id, i.version, i.mandator_id, i.itemType_id, t.name AS itemTypeName, i.title,
       ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.tag2, i.description, i.isExternal,
       i.educationTime, i.created, i.deleted,
       COUNT(*) OVER () AS TotalCount
FROM vItemsCurrent i
JOIN tblItemTypes t ON t.id = i.itemType_id
WHERE (i.mandator_id = @mandator_id OR (@trainingsMultiMandator = 1 AND i.itemType_id IN (2, 8)))
  AND ((i.isExternal = 0 AND i.itemType_id IN (SELECT id FROM @internalItemTypes))
       OR (i.isExternal = 1 AND i.itemType_id IN (SELECT id FROM @externalItemTypes)))
  AND (ifnull(@pattern1, '') IN ('', '%') OR i.title LIKE @pattern1 OR i.tag LIKE @pattern1
       OR i.title LIKE ifnull(@pattern2, @pattern1) OR i.tag LIKE ifnull(@pattern2, @pattern1))
  AND (@tagFilter IS NULL OR i.tag LIKE @tagFilter)
  AND (ifnull(@isDeletedItem, 0) = 1 OR i.deleted IS NULL)
  AND (ifnull(@isScorable, 0) = 0 OR t.isScorable = 1)
  AND (ifnull(@isAvailableForEduCatalog, 0) = 0 OR i.isAvailableForEduCatalog = 1 OR i.itemType_id NOT IN (1000, 1001))
  AND (ifnull(@excludeEduOffer, 0) = 0 OR i.itemType_id <> 1000)
ORDER BY CASE @orderBy WHEN 'tag' THEN i.tag WHEN 'created' THEN i.created WHEN 'itemtype' THEN i.itemType_id ELSE i.title END,
         i.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
