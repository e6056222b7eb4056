-- sp_GetItemByTag @mandator_id, @tag: the ids of the mandator's items (not deleted) with that tag.
SELECT i.id FROM vItemsCurrent i
WHERE i.mandator_id = @mandator_id AND i.tag = @tag AND i.deleted IS NULL
ORDER BY i.created;
