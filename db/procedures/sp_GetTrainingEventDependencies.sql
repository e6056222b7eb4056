-- sp_GetTrainingEventDependencies @training_id, @version: what depends on the event: the modules that hold it (of its version @version when given; dependencyType 'Module') and the users whose status in it is a booking, an invitation or a place on the waiting list (dependencyType 'User')
SELECT 'Module' AS dependencyType, x.module_id AS id, NULL AS user_id, i.title, i.itemType_id
FROM tblModuleItems x JOIN vItemsCurrent i ON i.id = x.module_id
WHERE x.item_id = @training_id AND x.isTempVersion = 0 AND (@version IS NULL OR x.itemVersion = @version)
UNION ALL
SELECT 'User', NULL, u.intUserCn, trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')), NULL
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id AND s.statusCode IN ('S27_IS_WAITING', 'S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')
ORDER BY 1, 4;
