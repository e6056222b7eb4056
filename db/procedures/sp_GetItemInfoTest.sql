-- sp_GetItemInfoTest @item_id, @user_id, @module_id, @version: what the info page of a test shows: the test (of the
-- given version, else the current one) with its TAS data, the time it is available in the module @module_id (when
-- given), and the user's sessions in it: how many, the last one (date, score, passed) and whether his result is reset
SELECT i.id, i.version, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.description, i.learningContent,
       i.educationTime, i.image_file_id, t.internalName, t.player_id, t.isGroupTest, t.questionCount, t.passingScore,
       mi.availableFrom, mi.availableTo, mi.expirationDate, mi.isMandatory,
       CAST((SELECT count(*) FROM tblTasTestSessions s WHERE s.test_id = i.id AND s.user_id = @user_id AND s.deleted IS NULL) AS int) AS sessionCount,
       ls.startDate AS lastSessionDate, ls.score AS lastScore, ls.passed AS lastPassed,
       CAST(ls.expired IS NOT NULL AS bit) AS isReset
FROM tblItems i
JOIN tblTasTests t ON t.id = i.id
LEFT JOIN tblModuleItems mi ON mi.module_id = @module_id AND mi.item_id = i.id AND mi.isTempVersion = 0
LEFT JOIN tblTasTestSessions ls ON ls.id = (SELECT s.id FROM tblTasTestSessions s WHERE s.test_id = i.id AND s.user_id = @user_id AND s.deleted IS NULL
                                            ORDER BY s.startDate DESC LIMIT 1)
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
