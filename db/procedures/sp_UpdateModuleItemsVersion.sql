-- sp_UpdateModuleItemsVersion @module_id: sets the item versions of the module's items to the items' current versions.
UPDATE tblModuleItems
SET itemVersion = (SELECT MAX(i.version) FROM tblItems i WHERE i.id = tblModuleItems.item_id AND i.isTempVersion = 0)
WHERE module_id = @module_id AND isTempVersion = 0;

SELECT 0 AS [@RETURN_VALUE];
