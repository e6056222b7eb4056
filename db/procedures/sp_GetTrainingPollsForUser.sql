-- sp_GetTrainingPollsForUser @user_id: the events the user took part in whose title has a feedback poll (test_id) or an event feedback poll (eventFeedback_id), with those polls and his feedback (finished, score; NULL: not given), the latest event first
SELECT t.id AS training_id, t.trainingTitle_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, t.startDate, t.endDate,
    tt.test_id, tt.eventFeedback_id, f.finished, f.score, CAST(CASE WHEN f.finished IS NULL THEN 0 ELSE 1 END AS bit) AS feedbackFinished
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN tblTrainingFeedback f ON f.training_id = t.id AND f.user_id = s.user_id
WHERE s.user_id = @user_id AND s.statusCode IN ('S82_WAS_PRESENT', 'S90_PARTICIPATED')
    AND (tt.test_id IS NOT NULL OR tt.eventFeedback_id IS NOT NULL)
ORDER BY t.startDate DESC;
