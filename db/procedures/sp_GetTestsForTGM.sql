-- sp_GetTestsForTGM @user_id: the tests of the target group manager's mandator whose results the manager may view
SELECT i.id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, t.internalName, t.player_id, t.isGroupTest,
       (SELECT COUNT(*) FROM tblTasTestSessions s WHERE s.test_id = i.id) AS sessionCount
FROM vItemsCurrent i
JOIN tblTasTests t ON t.id = i.id
WHERE i.itemType_id = 0 AND i.deleted IS NULL
  AND i.mandator_id = (SELECT mandator_id FROM v_Users WHERE intUserCn = @user_id)
ORDER BY i.title;
