-- sp_CreateItemOUPermissionsTempVersion @item_id, @ou_rights (typeGuidIntPairs: organisation unit, right), @version
-- (out): writes the item's new organisation unit rights as a temporary version (sp_CommitVersion puts them in place
-- of the current ones); @version receives the version.
DELETE FROM tblItemsOUPermissions_temp WHERE item_id = @item_id;
SELECT ifnull((SELECT MAX(version) FROM (SELECT version FROM tblItemsOUPermissions WHERE item_id = @item_id UNION ALL SELECT version FROM tblItemsOUPermissions_temp WHERE item_id = @item_id)), 0) + 1 AS [@version];

INSERT INTO tblItemsOUPermissions_temp (item_id, organisationUnit_id, permission, version)
SELECT @item_id, r."key", r."value", @version FROM @ou_rights r;

SELECT 0 AS [@RETURN_VALUE];
