-- sp_GetAssignedUsersForTest @targetGroupList, @test_id, @filter, @user_id: the users of the requesting user's mandator
-- the test is assigned to (directly or through their target groups), only of the target groups in @targetGroupList
-- (comma separated ids) when given, names or login containing @filter; with their last session (date, score, passed,
-- reset) and how many sessions they had
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
       CAST((SELECT count(*) FROM tblTasTestSessions x WHERE x.test_id = @test_id AND x.user_id = u.intUserCn AND x.deleted IS NULL) AS int) AS sessionCount,
       ls.startDate AS lastSessionDate, ls.score, ls.passed, CAST(ls.expired IS NOT NULL AS bit) AS isReset
FROM v_Users u
LEFT JOIN tblTasTestSessions ls ON ls.id = (SELECT x.id FROM tblTasTestSessions x WHERE x.test_id = @test_id AND x.user_id = u.intUserCn AND x.deleted IS NULL
                                            ORDER BY x.startDate DESC LIMIT 1)
WHERE u.mandator_id = (SELECT mandator_id FROM tableUsers WHERE intUserCn = @user_id)
  AND EXISTS (SELECT 1 FROM vUserItemsAssigned a WHERE a.user_id = u.intUserCn AND a.item_id = @test_id)
  AND (ifnull(@targetGroupList, '') = '' OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn
       AND ',' || replace(@targetGroupList, ' ', '') || ',' LIKE '%,' || ut.targetGroup_id || ',%'))
  AND (ifnull(@filter, '') = '' OR u.lastname LIKE '%' || @filter || '%' OR u.firstname LIKE '%' || @filter || '%' OR u.descUserCn LIKE '%' || @filter || '%')
ORDER BY u.lastname, u.firstname, u.descUserCn;
