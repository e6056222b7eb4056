-- sp_GetTrainingUsersFeedbackStatus @training_id, @mandator_id, @usersForAllMandators, @notificationType_id, @requieresParticipation: the participants of an event (booked or, with requieresParticipation, participated) with their feedback: feedbackFinished, the date they gave it;
-- @notificationType_id (NotificationType) 6 FeedbackReminder / 16 EventFeedbackReminder / 17 EventFeedbackFirstReminder: only those who did not finish it, 7 FeedbackCompleted / 8 FeedbackCompletedPerMandator: only those who did; others: all
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.language_id AS Language_ID, s.statusCode,
    f.finished, f.score, CAST(CASE WHEN f.finished IS NULL THEN 0 ELSE 1 END AS bit) AS feedbackFinished
FROM vUserTrainingLastStatus s JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblTrainingFeedback f ON f.training_id = s.training_id AND f.user_id = s.user_id
WHERE s.training_id = @training_id AND (ifnull(@usersForAllMandators, 0) = 1 OR u.mandator_id = @mandator_id)
    AND (s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
        OR (ifnull(@requieresParticipation, 0) = 0 AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')))
    AND (ifnull(@notificationType_id, -1) NOT IN (6, 7, 8, 16, 17) OR (f.finished IS NOT NULL) = (@notificationType_id IN (7, 8)))
ORDER BY u.lastname, u.firstname;
