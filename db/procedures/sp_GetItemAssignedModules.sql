-- sp_GetItemAssignedModules @item_id, @mandator_id, @combineModules: the modules (id, title) the item is in.
SELECT DISTINCT m.id, m.title, m.titleForLearners
FROM tblModuleItems mi
JOIN vItemsCurrent m ON m.id = mi.module_id
WHERE mi.item_id = @item_id AND mi.isTempVersion = 0 AND m.deleted IS NULL
  AND m.mandator_id = @mandator_id
  AND (@combineModules = 1 OR m.itemType_id = 1001)
ORDER BY m.title;
