-- sp_CountItemsWithTag @tag, @item_id, @mandator_id: how many other items of the mandator (not deleted) have the tag.
SELECT COUNT(*) AS itemCount
FROM vItemsCurrent
WHERE tag = @tag AND id <> ifnull(@item_id, '') AND mandator_id = @mandator_id AND deleted IS NULL;
