-- sp_GetItemLearningObjectives @itemId, @version: the learning objective of the item (a theme's or a video's, of that
-- version, else the current one).
SELECT x.learningObjective FROM (
    SELECT t.learningObjective, t.version FROM tblThemes t
    WHERE t.id = @itemId AND (@version IS NULL AND t.isTempVersion = 0 OR t.version = @version)
    UNION ALL
    SELECT v.learningObjective, v.version FROM tblVideos v
    WHERE v.id = @itemId AND (@version IS NULL OR v.version = @version)
) x
ORDER BY x.version DESC
LIMIT 1;
