-- sp_GetSubjectsAssignedToTrainingTitleEvents @trainingTitleId: the subjects of the title that agenda entries of its events treat (topic_id), each with the titles of those events (trainingEvents, comma-separated)
SELECT s.subject_id, group_concat(DISTINCT i.title) AS trainingEvents
FROM tblTrainingTitlesSubjects s
JOIN tblTrainings t ON t.trainingTitle_id = s.trainingTitle_id
JOIN tblTrainingAgendaDays d ON d.training_id = t.id
JOIN tblTrainingAgendaDayEntries e ON e.agendaDay_id = d.id AND e.topic_id = s.subject_id
JOIN vItemsCurrent i ON i.id = t.id
WHERE s.trainingTitle_id = @trainingTitleId
GROUP BY s.subject_id;
