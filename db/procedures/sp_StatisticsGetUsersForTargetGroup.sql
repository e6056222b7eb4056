-- sp_StatisticsGetUsersForTargetGroup @intTargetGroup, @vchSearchString: the users of the target group whose login or name contains the search text (all when none): intUserCn, descUserCn, firstname, lastname
SELECT u.intUserCn, u.descUserCn, u.firstname, u.lastname
FROM tblUsersTargetGroups ut JOIN v_Users u ON u.intUserCn = ut.UserCn
WHERE ut.targetGroup_id = @intTargetGroup
  AND (ifnull(@vchSearchString, '') = '' OR u.descUserCn LIKE '%' || @vchSearchString || '%'
       OR ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '') LIKE '%' || @vchSearchString || '%')
ORDER BY u.lastname, u.firstname;
