-- sp_GetTrainingAgendaLearningTargets @training_id: the learning targets of an event's agenda: for each active agenda day (DayNumber: its place among the
-- days, from 1) each entry whose content has a learning target (assigned by the event's mandator): OrderId of the entry, AgendaDayId, LearningTargetId,
-- LearningTargetTitle; by day and order
SELECT CAST((SELECT COUNT(*) FROM tblTrainingAgendaDays d2 WHERE d2.training_id = d.training_id AND d2.active = 1
        AND (d2.orderId < d.orderId OR (d2.orderId = d.orderId AND d2.id <= d.id))) AS int) AS DayNumber,
    e.orderId AS OrderId, d.id AS AgendaDayId, cl.learningTarget_id AS LearningTargetId, lt.title AS LearningTargetTitle
FROM tblTrainingAgendaDays d JOIN tblTrainings t ON t.id = d.training_id
JOIN tblTrainingAgendaDayEntries e ON e.agendaDay_id = d.id
JOIN tblTrainingAgendaContentLearningTargets cl ON cl.content_id = e.content_id AND cl.mandator_id = t.mandator_id
JOIN tblObjects lt ON lt.id = cl.learningTarget_id AND lt.isTempVersion = 0
    AND lt.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = lt.id AND x.isTempVersion = 0)
WHERE d.training_id = @training_id AND d.active = 1 AND lt.deleted IS NULL
ORDER BY d.orderId, d.id, e.orderId;
