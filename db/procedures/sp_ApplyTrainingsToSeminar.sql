-- sp_ApplyTrainingsToSeminar @module_id, @trainings_id_list: the module (curriculum) holds the training titles and events of the list ("'{id}', '{id}'", as BOTraining builds it; NULL or empty: none) as its training items, appended after its other items (the items already there keep their settings; training items not in the list are removed); return status 2 if there is no such module.
SELECT CASE WHEN EXISTS (SELECT 1 FROM vItemsCurrent WHERE id = @module_id AND itemType_id = 1001) THEN 0 ELSE 2 END AS [@RETURN_VALUE];
DELETE FROM tblModuleItems
WHERE module_id = @module_id AND isTempVersion = 0 AND itemType_id IN (2, 8)
    AND instr(lower(ifnull(@trainings_id_list, '')), '{' || lower(item_id) || '}') = 0;
INSERT INTO tblModuleItems (id, module_id, item_id, itemType_id, version, isTempVersion, itemVersion, sortOrder)
SELECT lower(newid()), @module_id, i.id, i.itemType_id,
    ifnull((SELECT MAX(version) FROM tblModuleItems WHERE module_id = @module_id AND isTempVersion = 0), 1), 0, i.version,
    ifnull((SELECT MAX(sortOrder) FROM tblModuleItems WHERE module_id = @module_id AND isTempVersion = 0), 0)
        + ROW_NUMBER() OVER (ORDER BY instr(lower(@trainings_id_list), '{' || lower(i.id) || '}'))
FROM vItemsCurrent i
WHERE @RETURN_VALUE = 0 AND i.itemType_id IN (2, 8) AND instr(lower(ifnull(@trainings_id_list, '')), '{' || lower(i.id) || '}') > 0
    AND NOT EXISTS (SELECT 1 FROM tblModuleItems x WHERE x.module_id = @module_id AND x.item_id = i.id AND x.isTempVersion = 0);
