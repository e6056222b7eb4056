-- sp_GetItemMandator @item_id, @version: the mandator of the item (of that version, else of its current one).
SELECT i.mandator_id FROM tblItems i
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
