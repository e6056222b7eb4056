-- sp_GetTrainingTitleTabsForXtcModule @module_id: the training titles in the (extended curriculum) module, in their
-- order: TrainingTitleId and the title for learners (else the title).
SELECT mi.item_id AS TrainingTitleId, ifnull(i.titleForLearners, i.title) AS TitleForLearnerWithFallback
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id
WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND i.itemType_id = 8 AND i.deleted IS NULL
ORDER BY mi.sortOrder;
