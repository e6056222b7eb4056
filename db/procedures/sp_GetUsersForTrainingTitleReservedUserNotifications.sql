-- sp_GetUsersForTrainingTitleReservedUserNotifications @trainingTitle_ids (typeGuidList): the users (not deleted, not blocked) who reserved a seat of one of the titles, with the title and their business mail address, to be told of new events
SELECT r.trainingTitle_id, i.title AS trainingTitle, ifnull(i.titleForLearners, i.title) AS titleForLearners, r.created AS reserved,
    u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, u.gender, u.language_id AS Language_ID, u.mandator_id
FROM tblTrainingTitleUserReservations r JOIN v_Users u ON u.intUserCn = r.user_id
LEFT JOIN vItemsCurrent i ON i.id = r.trainingTitle_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE r.trainingTitle_id IN (SELECT id FROM @trainingTitle_ids) AND u.blocked = 0
ORDER BY i.title, r.created;
