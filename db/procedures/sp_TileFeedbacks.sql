-- sp_TileFeedbacks @user_id, @mandator_id, @language_id, @records_per_page, @trainingsRequireParticipationForPoll, @recordsInDatabase OUTPUT: the learner desktop's feedback tiles: the first @records_per_page (NULL: all) events whose feedback the user still owes,
-- as sp_FindUserTrainingsWithOpenFeedback finds them, of those in the user's language @language_id or none, by end date; recordsInDatabase: their number
EXEC sp_FindUserTrainingsWithOpenFeedback @mandator_id = @mandator_id, @user_id = @user_id, @trainingsRequireParticipationForPoll = @trainingsRequireParticipationForPoll
DELETE FROM temp.userTrainingsWithOpenFeedback
WHERE training_id IN (SELECT i.id FROM vItemsCurrent i WHERE i.language_id IS NOT NULL AND i.language_id <> @language_id);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.userTrainingsWithOpenFeedback;

SELECT t.id, i.image_file_id, CAST(ifnull(i.titleForLearners, i.title) AS nvarchar) AS titleForLearner, t.startDate AS startdate, t.endDate AS enddate
FROM temp.userTrainingsWithOpenFeedback o JOIN tblTrainings t ON t.id = o.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY t.endDate
LIMIT ifnull(@records_per_page, -1);

DROP TABLE temp.userTrainingsWithOpenFeedback;
