-- sp_CheckActionCausesQualificationEnd @qualification_id, @targetGroups typeIntList, @users typeIntList: whose running
-- qualification periods would end if the target groups were taken from the qualification (@qualification_id; any
-- qualification holding them when NULL), or the users (@users, when given) from the target groups: the users in one of
-- the target groups and in no other target group of the qualification, with an open period of it (ending today or later)
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname,
       o.id AS qualification_id, o.title, p.id AS qualificationPeriod_id, p.startDate, p.endDate
FROM tblUserQualificationPeriods p
JOIN tblObjects o ON o.id = p.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL
     AND o.version = (SELECT MAX(v.version) FROM tblObjects v WHERE v.id = o.id AND v.isTempVersion = 0)
JOIN v_Users u ON u.intUserCn = p.user_id
WHERE (@qualification_id IS NULL OR p.qualification_id = @qualification_id)
  AND p.endDate >= date('now', 'localtime')
  AND (NOT EXISTS (SELECT 1 FROM @users) OR u.intUserCn IN (SELECT id FROM @users))
  AND EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
              WHERE qt.qualification_id = p.qualification_id AND ut.UserCn = u.intUserCn AND qt.targetGroup_id IN (SELECT id FROM @targetGroups))
  AND NOT EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
                  WHERE qt.qualification_id = p.qualification_id AND ut.UserCn = u.intUserCn AND qt.targetGroup_id NOT IN (SELECT id FROM @targetGroups))
ORDER BY u.lastname, u.firstname, o.title;
