-- sp_GetAllTrainingTitlesAvailableForUserReservations @mandatorId: the training titles (of the mandator or shared with it, not archived) whose seats users
-- may reserve (allowReservation), with the number of reservations, by title
SELECT tt.id, tt.id AS trainingTitle_id, i.title, i.titleForLearners, tt.department, tt.mandator_id,
    CAST((SELECT COUNT(*) FROM tblTrainingTitleUserReservations r WHERE r.trainingTitle_id = tt.id) AS int) AS reservationCount
FROM tblTrainingTitles tt LEFT JOIN vItemsCurrent i ON i.id = tt.id
WHERE tt.allowReservation = 1 AND tt.isArchived = 0
    AND (tt.mandator_id = @mandatorId OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = tt.id AND m.mandator_id = @mandatorId))
ORDER BY i.title;
