-- sp_StatisticsGetUserItemsWithStatus @mandator_id, @user_id, @module_id, @language_id: the items of the module (of the mandator) in their order with the user's latest status in each (0 none), its date and score, and the item type's name in the language (the mandator's resource string AdminTool.AdminModuleDesigner.ModuleItemTypes.<type>, else the type's name)
SELECT mi.item_id, i.title, i.titleForLearners, i.itemType_id, ifnull((SELECT rs.resourceValue FROM tblResourceStrings rs WHERE rs.mandator_id = @mandator_id AND rs.language_id = @language_id
        AND rs.resourceKey = 'AdminTool.AdminModuleDesigner.ModuleItemTypes.' || i.itemType_id), t.name) AS itemTypeName, mi.sortOrder, mi.isMandatory,
    ifnull(h.status, 0) AS status, h.startDate AS statusDate, h.score
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id AND i.mandator_id = @mandator_id
LEFT JOIN tblItemTypes t ON t.id = i.itemType_id
LEFT JOIN vUserItemLastStatus h ON h.item_id = mi.item_id AND h.user_id = @user_id
WHERE mi.module_id = @module_id AND mi.isTempVersion = 0
ORDER BY mi.sortOrder;
