-- sp_GetUserQualifications @user_id (NULL: all users), @mandator_id, @includeDeleted, @onlyWithScores, @includeUnassigned: the users' qualifications of the mandator (through their target groups; with @includeUnassigned also those they only have periods in), the current period and the education time acquired in it (items of the qualification passed)
SELECT q.id AS qualification_id, o.title, ifnull(o.titleForLearners, o.title) AS titleForLearners, u.intUserCn AS user_id,
       q.minTime, q.minTimeYearly, q.periodDurationMonths, q.periodBeginning, q.referenceKey,
       p.id AS qualificationPeriod_id, p.startDate, p.endDate, p.year,
       CAST(ifnull((SELECT SUM(i.educationTime) FROM tblQualificationsItems qi
                    JOIN vItemsCurrent i ON i.id = qi.item_id
                    WHERE qi.qualification_id = q.id
                      AND EXISTS (SELECT 1 FROM tblStatusUserItemHistory h WHERE h.user_id = u.intUserCn AND h.item_id = i.id AND h.status = 2 AND h.confirmed = 1
                                  AND (p.id IS NULL OR h.startDate BETWEEN p.startDate AND p.endDate))), 0) AS int) AS acquiredEducationTime,
       CAST(EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
                    WHERE qt.qualification_id = q.id AND ut.UserCn = u.intUserCn) AS bit) AS isAssigned,
       o.deleted
FROM tblObjects o
JOIN tblQualifications q ON q.id = o.id AND q.version = (SELECT MAX(x.version) FROM tblQualifications x WHERE x.id = q.id)
JOIN v_Users u ON u.mandator_id = o.mandator_id AND (@user_id IS NULL OR u.intUserCn = @user_id)
LEFT JOIN tblUserQualificationPeriods p ON p.qualification_id = q.id AND p.user_id = u.intUserCn
     AND p.startDate = (SELECT MAX(y.startDate) FROM tblUserQualificationPeriods y WHERE y.qualification_id = q.id AND y.user_id = u.intUserCn)
WHERE o.mandator_id = @mandator_id AND o.objectType = 1
  AND o.isTempVersion = 0 AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
  AND (@includeDeleted = 1 OR o.deleted IS NULL)
  AND (EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
               WHERE qt.qualification_id = q.id AND ut.UserCn = u.intUserCn)
       OR (@includeUnassigned = 1 AND p.id IS NOT NULL))
  AND (@onlyWithScores = 0 OR EXISTS (SELECT 1 FROM tblQualificationsItems qi JOIN tblStatusUserItemHistory h ON h.item_id = qi.item_id
                                      WHERE qi.qualification_id = q.id AND h.user_id = u.intUserCn AND h.status = 2))
ORDER BY u.intUserCn, o.title;
