-- fn_GetCreditPoints(@mandator_id, @qualification_id, @periodYear, @yellowSingle, @yellowMulti): the credit points of
-- the users (not deleted) of the mandator in the qualifications (of @qualification_id only when given) their target
-- groups have: per user and qualification the period (of the year @periodYear, else the latest), the minimum time
-- (minTime) and the education time of the qualification's items passed (confirmed) in the period
-- (acquiredEducationTime), and the status (BOQualifications.QualificationStatus): 0 grey (no period or no minimum), 1
-- green (the minimum reached, or a running period at or above @yellowSingle percent of it; @yellowMulti for a period of
-- more than twelve months), 2 yellow (below that), 3 red (the period ended below the minimum). Used by the credit point
-- lists of users.
SELECT c.user_id, c.qualification_id, c.qualificationTitle, c.qualificationPeriod_id, c.startDate, c.endDate, c.periodYear,
    c.minTime, c.acquiredEducationTime,
    CASE WHEN c.qualificationPeriod_id IS NULL OR c.minTime <= 0 THEN 0
         WHEN c.acquiredEducationTime >= c.minTime THEN 1
         WHEN c.endDate < getdate() THEN 3
         WHEN c.acquiredEducationTime * 100 < c.minTime * CASE WHEN c.periodDurationMonths > 12 THEN @yellowMulti ELSE @yellowSingle END THEN 2
         ELSE 1 END AS qualificationStatus
FROM (SELECT u.intUserCn AS user_id, q.id AS qualification_id, o.title AS qualificationTitle, q.minTime, q.periodDurationMonths,
          p.id AS qualificationPeriod_id, p.startDate, p.endDate, ifnull(p.year, CAST(strftime('%Y', p.startDate) AS int)) AS periodYear,
          ifnull((SELECT SUM(i.educationTime) FROM tblQualificationsItems qi JOIN vItemsCurrent i ON i.id = qi.item_id
                  WHERE qi.qualification_id = q.id
                    AND qi.item_id IN (SELECT h.item_id FROM tblStatusUserItemHistory h WHERE h.user_id = u.intUserCn
                                       AND h.status = 2 AND h.confirmed = 1 AND h.startDate BETWEEN p.startDate AND p.endDate)), 0)
              AS acquiredEducationTime
      FROM v_Users u
      JOIN tblObjects o ON o.mandator_id = u.mandator_id AND o.objectType = 1 AND o.deleted IS NULL AND o.isTempVersion = 0
          AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
      JOIN tblQualifications q ON q.id = o.id AND q.version = (SELECT MAX(x.version) FROM tblQualifications x WHERE x.id = q.id)
      LEFT JOIN tblUserQualificationPeriods p ON p.id = (
          SELECT y.id FROM tblUserQualificationPeriods y WHERE y.qualification_id = q.id AND y.user_id = u.intUserCn
            AND (@periodYear IS NULL OR ifnull(y.year, CAST(strftime('%Y', y.startDate) AS int)) = @periodYear)
          ORDER BY y.startDate DESC LIMIT 1)
      WHERE u.mandator_id = @mandator_id AND (@qualification_id IS NULL OR q.id = @qualification_id)
        AND EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
                    WHERE qt.qualification_id = q.id AND ut.UserCn = u.intUserCn)) c
