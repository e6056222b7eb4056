-- sp_GetTasStatsDeletedTestForUser @user_id, @lang_id, @test_id: the user's deleted sessions of the test, the youngest
-- first, with the test's title (for learners in the item's language)
SELECT s.id AS testsession_id, s.test_id, CASE WHEN ifnull(i.language_id, @lang_id) = @lang_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS title,
       s.module_id, s.startDate, s.endDate, s.score, s.passed, s.state, s.deleted
FROM tblTasTestSessions s
JOIN vItemsCurrent i ON i.id = s.test_id
WHERE s.user_id = @user_id AND s.test_id = @test_id AND s.deleted IS NOT NULL
ORDER BY s.startDate DESC;
