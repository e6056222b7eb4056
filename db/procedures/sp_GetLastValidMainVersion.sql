-- sp_GetLastValidMainVersion @item_id, @created: the committed version of the item that was valid at @created (the
-- highest whose version was created by then), without @created the current one (itemVersion).
SELECT i.version AS itemVersion
FROM tblItems i
WHERE i.id = @item_id AND i.isTempVersion = 0
  AND (@created IS NULL OR ifnull(i.versionCreated, i.created) <= @created)
ORDER BY i.version DESC
LIMIT 1;
