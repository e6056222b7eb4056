-- sp_GetScoreableItems @mandator_id, @multiMandator, @itemType, @searchFilter, @assignedMode, @assignedItems typeGuidList:
-- the items that give education time (scorable types, not deleted) a qualification can hold: the mandator's (trainings
-- and training titles of all mandators with @multiMandator 1), of the type @itemType (100: all), title or tag containing
-- @searchFilter; @assignedMode 1: only the items @assignedItems (those assigned), 0: only the others
SELECT i.id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.itemType_id, t.name AS itemTypeName,
       i.tag, i.educationTime, i.mandator_id, i.isExternal
FROM vItemsCurrent i
JOIN tblItemTypes t ON t.id = i.itemType_id AND t.isScorable = 1
WHERE i.deleted IS NULL
  AND (i.mandator_id = @mandator_id OR (ifnull(@multiMandator, 0) = 1 AND i.itemType_id IN (2, 8)))
  AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType)
  AND (ifnull(@searchFilter, '') = '' OR i.title LIKE '%' || @searchFilter || '%' OR i.tag LIKE '%' || @searchFilter || '%')
  AND CASE WHEN ifnull(@assignedMode, 0) = 1 THEN i.id IN (SELECT id FROM @assignedItems)
           ELSE i.id NOT IN (SELECT id FROM @assignedItems) END
ORDER BY i.title;
