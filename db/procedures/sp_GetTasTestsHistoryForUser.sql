-- sp_GetTasTestsHistoryForUser @user_id, @lang_id: the user's test sessions, the youngest first, with the tests' titles (for learners in the item's language)
SELECT s.id AS testsession_id, s.test_id, CASE WHEN ifnull(i.language_id, @lang_id) = @lang_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS title,
       s.module_id, s.startDate, s.endDate, s.score, s.passed, s.state
FROM tblTasTestSessions s
JOIN vItemsCurrent i ON i.id = s.test_id
WHERE s.user_id = @user_id
ORDER BY s.startDate DESC;
