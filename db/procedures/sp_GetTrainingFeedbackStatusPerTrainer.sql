-- sp_GetTrainingFeedbackStatusPerTrainer @trainingId, @mandatorId, @usersForAllMandators, @notificationType: per (not deleted) trainer of the event, as a mail recipient (id, veldabexUserId: an internal one's user, languageId, names, email), the feedbacks owed by the
-- participants (of the mandator unless @usersForAllMandators; totalFeedbacks) and finished about him or the event as a whole (feedbacksCompleted), and whether one was finished since the event's last notification of type @notificationType was handled
-- (anyCompletedSinceLastNotification; any finished one when there was none)
SELECT tr.id, tr.user_id AS veldabexUserId, u.language_id AS languageId, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName,
    CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName, CAST(ifnull(c.email, tr.email) AS nvarchar) AS email,
    CAST(COUNT(p.user_id) AS int) AS totalFeedbacks,
    CAST(COUNT(f.finished) AS int) AS feedbacksCompleted,
    CAST(CASE WHEN MAX(f.finished) > ifnull((SELECT MAX(n.handled) FROM tblTrainingNotifications n WHERE n.training_id = x.training_id AND n.notificationType_id = @notificationType), '') THEN 1 ELSE 0 END AS bit) AS anyCompletedSinceLastNotification
FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id AND tr.isDeleted = 0
LEFT JOIN v_Users u ON u.intUserCn = tr.user_id LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN (vUserTrainingLastStatus p JOIN tableUsers pu ON pu.intUserCn = p.user_id AND (ifnull(@usersForAllMandators, 0) = 1 OR pu.mandator_id = @mandatorId))
    ON p.training_id = x.training_id AND p.statusCode IN ('S82_WAS_PRESENT', 'S90_PARTICIPATED')
LEFT JOIN tblTrainingFeedback f ON f.training_id = x.training_id AND f.user_id = p.user_id AND f.finished IS NOT NULL AND (f.trainer_id IS NULL OR f.trainer_id = tr.id)
WHERE x.training_id = @trainingId
GROUP BY tr.id, tr.user_id, u.language_id, u.firstname, tr.firstName, u.lastname, tr.lastName, c.email, tr.email, x.training_id, x.sortOrder
ORDER BY x.sortOrder;
