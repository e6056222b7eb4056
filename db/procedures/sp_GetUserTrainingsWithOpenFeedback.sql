-- sp_GetUserTrainingsWithOpenFeedback @mandator_id, @user_id, @trainingsRequireParticipationForPoll: the events whose feedback the user still owes, as sp_FindUserTrainingsWithOpenFeedback finds them, with the period it is open (availableFrom, availableTo)
-- and the feedbacks owed (neededFeedbacks: one per event) and given (doneFeedbacks), by end date
EXEC sp_FindUserTrainingsWithOpenFeedback @mandator_id = @mandator_id, @user_id = @user_id, @trainingsRequireParticipationForPoll = @trainingsRequireParticipationForPoll

SELECT t.id, t.trainingTitle_id, i.title, CAST(ifnull(i.titleForLearners, i.title) AS nvarchar) AS titleForLearners, i.image_file_id, t.startDate, t.endDate,
    CAST(o.availableFrom AS datetime) AS availableFrom, CAST(o.availableTo AS datetime) AS availableTo,
    CAST(1 AS int) AS neededFeedbacks,
    CAST((SELECT COUNT(*) FROM tblTrainingFeedback f WHERE f.training_id = t.id AND f.user_id = @user_id AND f.finished IS NOT NULL) AS int) AS doneFeedbacks
FROM temp.userTrainingsWithOpenFeedback o JOIN tblTrainings t ON t.id = o.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY t.endDate;

DROP TABLE temp.userTrainingsWithOpenFeedback;
