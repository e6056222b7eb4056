-- sp_GetUsersForQualification @mandator_id, @qualification_id, @pattern1, @pattern2, @filterLogin, @filterDivision,
-- @filterRegNumber, @filterYear, @targetGroup_id, @sortOrder, @cursorPos, @maxRecords, @maxRecordsInDatabase (out): a
-- page (from row @cursorPos, 1-based; all rows without @maxRecords) of the mandator's users in the qualification's
-- target groups, each with his latest period (of the year @filterYear, when given) and the education time acquired in
-- it (items of the qualification passed, confirmed); names or login like the patterns, login, division and register
-- number containing the filters, only members of @targetGroup_id when given; @sortOrder as BOUser.SortSpec (0/1 last
-- name, 2/3 first name, 4/5 login; ascending/descending)
DROP TABLE IF EXISTS temp.qualificationUsers;
CREATE TEMP TABLE qualificationUsers AS
SELECT u.intUserCn AS user_id,
       (SELECT p.id FROM tblUserQualificationPeriods p WHERE p.qualification_id = @qualification_id AND p.user_id = u.intUserCn
          AND (@filterYear IS NULL OR ifnull(p.year, CAST(strftime('%Y', p.startDate) AS int)) = @filterYear)
        ORDER BY p.startDate DESC LIMIT 1) AS period_id
FROM v_Users u
WHERE u.mandator_id = @mandator_id
  AND EXISTS (SELECT 1 FROM tblQualificationsTargetGroups qt JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id
              WHERE qt.qualification_id = @qualification_id AND ut.UserCn = u.intUserCn)
  AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = u.intUserCn AND ut.targetGroup_id = @targetGroup_id))
  AND (@pattern1 IS NULL OR u.lastname LIKE @pattern1 OR u.firstname LIKE @pattern1 OR u.descUserCn LIKE @pattern1)
  AND (@pattern2 IS NULL OR u.lastname LIKE @pattern2 OR u.firstname LIKE @pattern2 OR u.descUserCn LIKE @pattern2)
  AND (@filterLogin IS NULL OR u.descUserCn LIKE '%' || @filterLogin || '%')
  AND (@filterDivision IS NULL OR u.division LIKE '%' || @filterDivision || '%')
  AND (@filterRegNumber IS NULL OR u.registernumber LIKE '%' || @filterRegNumber || '%')
  AND (@filterYear IS NULL OR EXISTS (SELECT 1 FROM tblUserQualificationPeriods p WHERE p.qualification_id = @qualification_id AND p.user_id = u.intUserCn
          AND ifnull(p.year, CAST(strftime('%Y', p.startDate) AS int)) = @filterYear));

SELECT CAST(count(*) AS int) AS [@maxRecordsInDatabase] FROM qualificationUsers;

SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, u.division, u.registernumber,
       p.id AS qualificationPeriod_id, p.startDate, p.endDate, CAST(ifnull(p.year, strftime('%Y', p.startDate)) AS int) AS year, p.status,
       CAST(ifnull((SELECT SUM(i.educationTime) FROM tblQualificationsItems qi JOIN vItemsCurrent i ON i.id = qi.item_id
                    WHERE qi.qualification_id = @qualification_id
                      AND EXISTS (SELECT 1 FROM tblStatusUserItemHistory h WHERE h.user_id = u.intUserCn AND h.item_id = i.id AND h.status = 2 AND h.confirmed = 1
                                  AND (p.id IS NULL OR h.startDate BETWEEN p.startDate AND p.endDate))), 0) AS int) AS acquiredEducationTime
FROM qualificationUsers q
JOIN tableUsers u ON u.intUserCn = q.user_id
LEFT JOIN tblUserQualificationPeriods p ON p.id = q.period_id
ORDER BY CASE ifnull(@sortOrder, 0) WHEN 0 THEN u.lastname WHEN 2 THEN u.firstname WHEN 4 THEN u.descUserCn END ASC,
         CASE @sortOrder WHEN 1 THEN u.lastname WHEN 3 THEN u.firstname WHEN 5 THEN u.descUserCn END DESC,
         u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@maxRecords, -1) OFFSET ifnull(@cursorPos, 1) - 1;
