-- sp_GetItemByTitle @mandator_id, @title, @itemType: the ids of the mandator's items (not deleted) with that title, of
-- the item type (100 All: any).
SELECT i.id FROM vItemsCurrent i
WHERE i.mandator_id = @mandator_id AND i.title = @title AND i.deleted IS NULL
  AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType)
ORDER BY i.created;
