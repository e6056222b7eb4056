-- sp_GetModuleItems @mandator_id, @multiMandator, @language_id, @combineModules, @module_id, @user_id: the items of the
-- module (with @combineModules also those of the modules in it) that are not deleted, in their order, and whether
-- each is assigned to the user. @language_id: nothing to pick: an item has one text (title, titleForLearners,
-- description in tblItems, written in its own language tblItems.language_id), there are no texts per language to choose from.
SELECT mi.id AS moduleItem_id, mi.module_id, mi.item_id, mi.itemType_id, i.itemType_id AS itemTypeOfItem, mi.sortOrder,
       i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description, i.educationTime,
       i.version, mi.itemVersion, mi.forceCompletion, mi.isMandatory, mi.isOptional, mi.isPrecondition,
       mi.dependsOnPreconditions, mi.hidden, mi.manualStart, mi.availableFrom, mi.availableTo, mi.expirationDate,
       mi.beginDate, mi.hasExamBeginDate, mi.isStartOfModule, mi.isEndOfModule, mi.hasElearning, mi.showInAppointments,
       i.isLinkGenerated, i.isInfoLinkGenerated, i.image_file_id,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments ua WHERE ua.item_id = mi.item_id AND ua.user_id = @user_id) AS bit) AS isAssignedToUser
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id
WHERE mi.isTempVersion = 0 AND i.deleted IS NULL
  AND (mi.module_id = @module_id
       OR (@combineModules = 1 AND mi.module_id IN (SELECT s.item_id FROM tblModuleItems s
                                                    WHERE s.module_id = @module_id AND s.isTempVersion = 0 AND s.itemType_id = 1001)))
  AND (@multiMandator = 1 OR i.mandator_id = @mandator_id)
ORDER BY CASE WHEN mi.module_id = @module_id THEN 0 ELSE 1 END, mi.sortOrder;
