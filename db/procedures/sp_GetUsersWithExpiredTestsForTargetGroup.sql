-- sp_GetUsersWithExpiredTestsForTargetGroup @targetGroup_id: the users of the target group with reset (expired) results
-- in the tests the target group reaches (its education offers' modules), with how many tests and the last reset
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
       CAST(count(DISTINCT s.test_id) AS int) AS expiredTestCount, CAST(max(s.expired) AS datetime) AS lastExpired
FROM tblUsersTargetGroups ut
JOIN v_Users u ON u.intUserCn = ut.UserCn
JOIN tblTasTestSessions s ON s.user_id = u.intUserCn AND s.expired IS NOT NULL AND s.deleted IS NULL
WHERE ut.targetGroup_id = @targetGroup_id
  AND s.test_id IN (SELECT item_id FROM vTargetGroupItems WHERE targetGroup_id = @targetGroup_id)
GROUP BY u.intUserCn
ORDER BY u.lastname, u.firstname;
