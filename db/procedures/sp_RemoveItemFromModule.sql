-- sp_RemoveItemFromModule @module_id, @item_id: takes the item out of the module.
DELETE FROM tblModuleItems WHERE module_id = @module_id AND item_id = @item_id AND isTempVersion = 0;

SELECT 0 AS [@RETURN_VALUE];
