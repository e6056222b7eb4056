-- sp_GetBlockingModuleItems @mandator_id, @module_id, @user_id, @moduleItem_id: the precondition items that block an item for the user: in the modules that hold @moduleItem_id as an item depending on preconditions (or in the module @module_id), the other precondition items the user has not completed (a training: no participation recorded), with the titles of module and item
SELECT mi.module_id, m.titleForLearners AS moduleTitleForLearners, m.title AS moduleTitle, mi.item_id, i.titleForLearners AS itemTitleForLearners,
    i.title AS itemTitle, mi.sortOrder
FROM tblModuleItems mi
JOIN vItemsCurrent m ON m.id = mi.module_id
JOIN vItemsCurrent i ON i.id = mi.item_id
WHERE mi.isPrecondition = 1 AND mi.item_id <> @moduleItem_id
    AND (mi.module_id = @module_id OR EXISTS (SELECT 1 FROM tblModuleItems d WHERE d.module_id = mi.module_id
        AND d.item_id = @moduleItem_id AND d.dependsOnPreconditions = 1))
    AND m.mandator_id = @mandator_id
    AND NOT EXISTS (SELECT 1 FROM vUserTrainingLastStatus s WHERE s.training_id = mi.item_id AND s.user_id = @user_id
        AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
ORDER BY m.titleForLearners, mi.sortOrder;
