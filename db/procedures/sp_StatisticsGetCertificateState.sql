-- sp_StatisticsGetCertificateState @theme_id, @intUserCn: the progress of the user in the theme: trackable SCOs, those
-- he completed, completedPercent, his last commit, his latest status in the theme (status, statusDate, score) and the
-- date of his certificate; no row for an unknown user or theme
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, t.id AS theme_id, t.title,
    CAST(ifnull(p.scoCount, (SELECT count(*) FROM tblThemeStructures s WHERE s.theme_id = t.id AND s.isTempVersion = 0 AND s.trackable = 1)) AS int) AS scoCount,
    CAST(ifnull(p.completedScoCount, 0) AS int) AS completedScoCount,
    CAST(CASE WHEN ifnull(p.scoCount, 0) > 0 THEN 100.0 * p.completedScoCount / p.scoCount ELSE 0 END AS float) AS completedPercent,
    CAST(p.lastCommit AS datetime) AS lastCommit, h.status, h.startDate AS statusDate, h.score,
    CAST((SELECT max(c.certificateDate) FROM tblUserItemCertificate c WHERE c.user_id = u.intUserCn AND c.item_id = t.id) AS datetime) AS certificateDate
FROM tableUsers u
JOIN vItemsCurrent t ON t.id = @theme_id
LEFT JOIN vScormUserThemeProgress p ON p.theme_id = t.id AND p.user_id = u.intUserCn
LEFT JOIN tblStatusUserItemHistory h ON h.id = (SELECT x.id FROM tblStatusUserItemHistory x WHERE x.user_id = u.intUserCn AND x.item_id = t.id
                                                ORDER BY x.startDate DESC LIMIT 1)
WHERE u.intUserCn = @intUserCn;
