-- sp_SaveItemOUPermissions @item_id, @ou_rights (typeGuidIntPairs: organisation unit, right), @mandator_id, @version
-- (out): replaces the organisation units' rights on the item; @version receives the item's current version.
DELETE FROM tblItemsOUPermissions WHERE item_id = @item_id AND isTempVersion = 0;

INSERT INTO tblItemsOUPermissions (item_id, organisationUnit_id, permission, version, isTempVersion)
SELECT @item_id, r."key", r."value",
       ifnull((SELECT MAX(version) FROM tblItems WHERE id = @item_id AND isTempVersion = 0), 1), 0
FROM @ou_rights r;

SELECT ifnull((SELECT MAX(version) FROM tblItems WHERE id = @item_id AND isTempVersion = 0
               AND (@mandator_id IS NULL OR mandator_id = @mandator_id)), 0) AS [@version];
