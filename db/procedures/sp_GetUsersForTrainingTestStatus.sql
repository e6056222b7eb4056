-- sp_GetUsersForTrainingTestStatus @training_id, @mandator_id, @usersForAllMandators, @language: the users who hold a seat of an event or took part
-- (of @mandator_id unless @usersForAllMandators) with the status of the test of the event's title (tt.test_id; testStatus, testScore, testDate of the
-- user's latest status of it; NULL: not started) and the test's title (@language, the language of the list, picks nothing: the items keep their titles
-- in one language, not per language)
SELECT s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, c.email, s.statusCode, tt.test_id, ti.title AS testTitle,
    h.status AS testStatus, h.score AS testScore, h.startDate AS testDate
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id LEFT JOIN vItemsCurrent ti ON ti.id = tt.test_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
LEFT JOIN tblStatusUserItemHistory h ON h.id = (SELECT h2.id FROM tblStatusUserItemHistory h2 WHERE h2.user_id = s.user_id AND h2.item_id = tt.test_id
    ORDER BY h2.startDate DESC LIMIT 1)
WHERE s.training_id = @training_id
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (ifnull(@usersForAllMandators, 0) = 1 OR u.mandator_id = @mandator_id)
ORDER BY u.lastname, u.firstname;
