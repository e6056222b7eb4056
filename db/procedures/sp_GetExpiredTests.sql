-- sp_GetExpiredTests @mandator_id, @language_id: the mandator's tests in which results were reset (expired: to be taken
-- again), with the title (for learners in the item's language), how many users' results and when the last one
SELECT i.id AS test_id, CASE WHEN ifnull(i.language_id, @language_id) = @language_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS title,
       t.internalName, CAST(count(DISTINCT s.user_id) AS int) AS userCount, CAST(max(s.expired) AS datetime) AS lastExpired
FROM tblTasTests t
JOIN vItemsCurrent i ON i.id = t.id
JOIN tblTasTestSessions s ON s.test_id = t.id AND s.expired IS NOT NULL AND s.deleted IS NULL
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL
GROUP BY i.id
ORDER BY 2;
