-- sp_GetUsersForTrainingStartNotification @trainingId, @mandatorId, @baseTemplateCodekey, @hybridParticipationOnlineCodekey, @hybridParticipationPresenceCodekey: the users of the mandator booked or invited in the event, to be told it starts, each with the mail template to use
-- (codekey: in a hybrid event the online one for users taking part online (hybridParticipation 2), the presence one for those present (1), else the base one), with their business mail address
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.gender, u.language_id AS Language_ID, s.statusCode, s.hybridParticipation,
    CASE WHEN t.isHybrid = 1 AND s.hybridParticipation = 2 THEN @hybridParticipationOnlineCodekey
         WHEN t.isHybrid = 1 AND s.hybridParticipation = 1 THEN @hybridParticipationPresenceCodekey
         ELSE @baseTemplateCodekey END AS codekey
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE s.training_id = @trainingId AND u.mandator_id = @mandatorId AND u.blocked = 0
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')
ORDER BY u.lastname, u.firstname;
