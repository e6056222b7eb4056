-- sp_GetGroupTestsForModule @mandator_id, @module_id, @current_user_id, @hasFullItemRight: the group tests of the module with their state (all with the full item right, else those the user owns or that are open to all)
SELECT i.id AS test_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, t.internalName, t.player_id, t.questionCount,
       mi.module_id, s.testSessionState, s.testPartIndex, s.questionIndex, s.action_id, s.changed
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id AND i.itemType_id = 0
JOIN tblTasTests t ON t.id = i.id AND t.isGroupTest = 1
LEFT JOIN tblTasGroupTestStates s ON s.test_id = i.id AND s.module_id = mi.module_id
WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND i.mandator_id = @mandator_id
  AND (@hasFullItemRight = 1 OR i.owner_id IN (-1, @current_user_id))
ORDER BY mi.sortOrder, i.title;
