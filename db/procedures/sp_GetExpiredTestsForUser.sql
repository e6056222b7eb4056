-- sp_GetExpiredTestsForUser @user_id, @targetGroup_id, @lang_id: the user's sessions with a reset (expired) result in the
-- tests the target group reaches (its education offers' modules), with the test's title (for learners in the item's language)
SELECT s.id AS testsession_id, s.test_id, CASE WHEN ifnull(i.language_id, @lang_id) = @lang_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS title,
       s.startDate, s.endDate, s.score, s.passed, s.expired
FROM tblTasTestSessions s
JOIN vItemsCurrent i ON i.id = s.test_id
WHERE s.user_id = @user_id AND s.expired IS NOT NULL AND s.deleted IS NULL
  AND s.test_id IN (SELECT item_id FROM vTargetGroupItems WHERE targetGroup_id = @targetGroup_id)
ORDER BY s.expired DESC, title;
