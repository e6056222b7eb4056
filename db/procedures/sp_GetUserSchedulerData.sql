-- sp_GetUserSchedulerData @userId: the user's dates for his scheduler: the items he has in modules (not deleted,
-- available for learners) with both a begin and an end there (availableFrom/availableTo of the module item), and the
-- training events he is booked or invited to (start and end of the event): item_id, itemType_id, title (for
-- learners), image_file_id, startDate, endDate; by start.
SELECT x.item_id, x.itemType_id, x.title, x.image_file_id, x.startDate, x.endDate FROM (
    SELECT i.id AS item_id, i.itemType_id, ifnull(i.titleForLearners, i.title) AS title, i.image_file_id,
           mi.availableFrom AS startDate, mi.availableTo AS endDate
    FROM vUserItems ui
    JOIN tblModuleItems mi ON mi.module_id = ui.module_id AND mi.item_id = ui.item_id AND mi.isTempVersion = 0
    JOIN vItemsCurrent i ON i.id = ui.item_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1
    WHERE ui.user_id = @userId AND mi.availableFrom IS NOT NULL AND mi.availableTo IS NOT NULL
    UNION
    SELECT i.id, i.itemType_id, ifnull(i.titleForLearners, i.title), i.image_file_id, t.startDate, t.endDate
    FROM vUserTrainingLastStatus s
    JOIN tblTrainings t ON t.id = s.training_id AND t.isCancelled = 0
    JOIN vItemsCurrent i ON i.id = t.id AND i.deleted IS NULL
    WHERE s.user_id = @userId AND s.actionclass_id IN (20, 30, 60) AND t.startDate IS NOT NULL AND t.endDate IS NOT NULL
) x
ORDER BY x.startDate, x.title;
