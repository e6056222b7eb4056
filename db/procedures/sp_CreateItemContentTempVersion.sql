-- sp_CreateItemContentTempVersion @item_id, @mandator_id, @name, @size, @checksum, @contentTypeFolder,
-- @currentContentFolder, @version (out): writes the item's content as a temporary version when it differs from the
-- current one (name, size, checksum, folder); @version receives the new version, NULL when nothing changed.
SELECT CASE WHEN NOT EXISTS (
    SELECT 1 FROM tblItemContents c
    WHERE c.item_id = @item_id AND c.isTempVersion = 0
      AND c.version = (SELECT MAX(x.version) FROM tblItemContents x WHERE x.item_id = @item_id AND x.isTempVersion = 0)
      AND ifnull(c.name, '') = ifnull(@name, '') AND ifnull(c.size, -1) = ifnull(@size, -1)
      AND ifnull(c.checksum, '') = ifnull(@checksum, '') AND ifnull(c.contentTypeFolder, '') = ifnull(@contentTypeFolder, ''))
  THEN ifnull((SELECT MAX(version) FROM tblItemContents WHERE item_id = @item_id), 0) + 1 END AS [@version];

INSERT INTO tblItemContents (item_id, version, isTempVersion, mandator_id, name, size, checksum, contentTypeFolder,
    currentContentFolder)
SELECT @item_id, @version, 1, @mandator_id, @name, @size, @checksum, @contentTypeFolder, @currentContentFolder
WHERE @version IS NOT NULL;

SELECT 0 AS [@RETURN_VALUE];
