-- sp_GetModulesWithGroupTests @mandator_id: the mandator's modules holding group tests
SELECT DISTINCT m.id, m.title, ifnull(m.titleForLearners, m.title) AS titleForLearners
FROM vItemsCurrent m
JOIN tblModuleItems mi ON mi.module_id = m.id AND mi.isTempVersion = 0
JOIN tblTasTests t ON t.id = mi.item_id AND t.isGroupTest = 1
WHERE m.mandator_id = @mandator_id AND m.itemType_id = 1001
ORDER BY m.title;
