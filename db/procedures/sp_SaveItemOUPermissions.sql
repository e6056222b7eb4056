-- sp_SaveItemOUPermissions @item_id, @ou_rights (typeGuidIntPairs: organisation unit, right), @mandator_id, @version
-- (out): replaces the organisation units' rights on the item; @version receives the item's current version.
DELETE FROM tblItemsOUPermissions WHERE item_id = @item_id;

INSERT INTO tblItemsOUPermissions (item_id, organisationUnit_id, permission, version)
SELECT @item_id, r."key", r."value",
       ifnull((SELECT MAX(version) FROM tblItems WHERE id = @item_id), 1)
FROM @ou_rights r;

SELECT ifnull((SELECT MAX(version) FROM tblItems WHERE id = @item_id
               AND (@mandator_id IS NULL OR mandator_id = @mandator_id)), 0) AS [@version];
