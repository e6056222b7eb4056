-- sp_FindUserTrainingsWithOpenFeedback @mandator_id, @user_id, @trainingsRequireParticipationForPoll: (for sp_GetUserTrainingsWithOpenFeedback and sp_TileFeedbacks) puts into temp.userTrainingsWithOpenFeedback the events of the mandator that ended, whose title has a feedback poll (test_id or eventFeedback_id),
-- that the user took part in (present or participated; unless @trainingsRequireParticipationForPoll also booked or invited) and for which he has not finished his feedback while it is open (from the end, after the title's eventFeedbackStartWeeks, up to eventFeedbackEndMonths after it),
-- with that period (availableFrom, availableTo: NULL without an end)
DROP TABLE IF EXISTS temp.userTrainingsWithOpenFeedback;
CREATE TEMP TABLE userTrainingsWithOpenFeedback AS
SELECT t.id AS training_id,
    strftime('%Y-%m-%d %H:%M:%f', ifnull(t.endDate, t.startDate), '+' || (7 * ifnull(tt.eventFeedbackStartWeeks, 0)) || ' days') AS availableFrom,
    CASE WHEN tt.eventFeedbackEndMonths IS NOT NULL THEN strftime('%Y-%m-%d %H:%M:%f', ifnull(t.endDate, t.startDate), '+' || tt.eventFeedbackEndMonths || ' months') END AS availableTo
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
WHERE s.user_id = @user_id AND t.mandator_id = @mandator_id AND t.isCancelled = 0
    AND (s.statusCode IN ('S82_WAS_PRESENT', 'S90_PARTICIPATED')
        OR (ifnull(@trainingsRequireParticipationForPoll, 0) = 0 AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')))
    AND (tt.test_id IS NOT NULL OR tt.eventFeedback_id IS NOT NULL)
    AND NOT EXISTS (SELECT 1 FROM tblTrainingFeedback f WHERE f.training_id = t.id AND f.user_id = s.user_id AND f.finished IS NOT NULL)
    AND strftime('%Y-%m-%d %H:%M:%f', ifnull(t.endDate, t.startDate), '+' || (7 * ifnull(tt.eventFeedbackStartWeeks, 0)) || ' days') <= getdate()
    AND (tt.eventFeedbackEndMonths IS NULL OR strftime('%Y-%m-%d %H:%M:%f', ifnull(t.endDate, t.startDate), '+' || tt.eventFeedbackEndMonths || ' months') >= getdate());
