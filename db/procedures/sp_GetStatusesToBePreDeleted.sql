-- sp_GetStatusesToBePreDeleted @mandator_id, @deleteAfterYearsDefault: the statuses of the mandator’s users that are older than the years their item keeps them (else the default), with what belongs to them (session, certificate, education time)
SELECT h.id AS status_id, h.item_id, h.user_id, u.descUserCn AS userName, a.archivedUser_id,
    CAST(i.itemType_id AS int) AS itemType, CAST(i.isExternal AS bit) AS isExternal,
    (SELECT c.id FROM tblUserItemCertificate c WHERE c.user_id = h.user_id AND c.item_id = h.item_id LIMIT 1) AS certificate_id,
    (SELECT s.id FROM tblUserItemScores s WHERE s.user_id = h.user_id AND s.item_id = h.item_id AND s.referenceScore_id IS NULL LIMIT 1) AS educationTime_id,
    h.session_id, CAST(h.startDate AS datetime) AS startDate,
    CAST((SELECT min(n.startDate) FROM tblStatusUserItemHistory n WHERE n.user_id = h.user_id AND n.item_id = h.item_id AND n.startDate > h.startDate) AS datetime) AS endDate,
    CAST(NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.session_id = h.session_id AND n.startDate > h.startDate) AS bit) AS isLatestStatusForSession
FROM tblStatusUserItemHistory h
JOIN v_Users u ON u.intUserCn = h.user_id
JOIN vItemsCurrent i ON i.id = h.item_id
LEFT JOIN tblArchivedUsers a ON a.user_id = h.user_id
WHERE u.mandator_id = @mandator_id
  AND h.startDate <= DATEADD(year, -ifnull(i.deleteAfterYears, @deleteAfterYearsDefault), getdate())
  AND NOT EXISTS (SELECT 1 FROM tblPreDeletionDetail p WHERE p.status_id = h.id)
ORDER BY h.startDate;
