-- sp_GetModuleItemsByModule @module_id, @itemType_id (100: all), @cursorPos (1-based), @recordsPerPage, @sortSpec,
-- @mandator_id, @user_id, @language_id: one page of the module's items (module item columns and the item's title, tag
-- and type) in their order (@sortSpec 1: reversed), with the number of all of them (recordsInDatabase).
SELECT mi.id, mi.module_id, mi.item_id, mi.version, mi.hidden, mi.manualStart, mi.availableFrom, mi.availableTo,
       mi.showInAppointments, mi.sortOrder, mi.isPrecondition, mi.dependsOnPreconditions, mi.isOptional,
       mi.forceCompletion, mi.isMandatory, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag,
       i.itemType_id, i.mandator_id, COUNT(*) OVER () AS recordsInDatabase
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id
WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND i.deleted IS NULL
  AND (@itemType_id IS NULL OR @itemType_id = 100 OR i.itemType_id = @itemType_id)
  AND (@mandator_id IS NULL OR i.mandator_id = @mandator_id OR i.itemType_id IN (2, 8))
ORDER BY CASE WHEN @sortSpec = 1 THEN -mi.sortOrder ELSE mi.sortOrder END
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
