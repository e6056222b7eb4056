-- sp_TileLearningRecommendation @userId, @mandatorId, @languageId, @recordsPerPage, @excludePassed, @recordsInDatabase
-- (out): the tests of the mandator whose sessions gave the user learning recommendations, the last session first (the
-- first @recordsPerPage; all without), without those whose last session he passed when @excludePassed: id,
-- image_file_id, titleForLearner (for learners in the item's language), description
DROP TABLE IF EXISTS temp.recommendationTests;
CREATE TEMP TABLE recommendationTests AS
SELECT i.id, max(s.startDate) AS lastSession
FROM vItemsCurrent i
JOIN tblTasTestSessions s ON s.test_id = i.id AND s.user_id = @userId AND s.deleted IS NULL
JOIN tblLearningRecommendationsByTestSession r ON r.testsession_id = s.id AND r.user_id = @userId
WHERE i.itemType_id = 0 AND i.deleted IS NULL AND i.mandator_id = @mandatorId
  AND (ifnull(@excludePassed, 0) = 0 OR NOT EXISTS (SELECT 1 FROM tblTasTestSessions l WHERE l.id = (
       SELECT x.id FROM tblTasTestSessions x WHERE x.test_id = i.id AND x.user_id = @userId AND x.deleted IS NULL ORDER BY x.startDate DESC LIMIT 1) AND l.passed = 1))
GROUP BY i.id;
SELECT CAST(count(*) AS int) AS [@recordsInDatabase] FROM recommendationTests;
SELECT i.id, i.image_file_id,
       CASE WHEN ifnull(i.language_id, @languageId) = @languageId THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS titleForLearner,
       i.description
FROM recommendationTests t
JOIN vItemsCurrent i ON i.id = t.id
ORDER BY t.lastSession DESC
LIMIT ifnull(nullif(@recordsPerPage, 0), -1);
