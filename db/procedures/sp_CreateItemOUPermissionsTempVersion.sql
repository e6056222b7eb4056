-- sp_CreateItemOUPermissionsTempVersion @item_id, @ou_rights (typeGuidIntPairs: organisation unit, right), @version
-- (out): writes the item's new organisation unit rights as a temporary version (sp_CommitVersion puts them in place
-- of the current ones); @version receives the version.
DELETE FROM tblItemsOUPermissions WHERE item_id = @item_id AND isTempVersion = 1;
SELECT ifnull((SELECT MAX(version) FROM tblItemsOUPermissions WHERE item_id = @item_id), 0) + 1 AS [@version];

INSERT INTO tblItemsOUPermissions (item_id, organisationUnit_id, permission, version, isTempVersion)
SELECT @item_id, r."key", r."value", @version, 1 FROM @ou_rights r;

SELECT 0 AS [@RETURN_VALUE];
