-- sp_GetStatusesToBePhysicallyDeleted @mandator_id, @deleteStatusPhysicalAfterDays: the statuses of the mandator pre-deleted by a run that began at least that many days ago (they belong to archived users)
SELECT h.id AS status_id, h.item_id, a.user_id, ou.descUserCn AS userName, a.archivedUser_id,
    CAST(i.itemType_id AS int) AS itemType, CAST(i.isExternal AS bit) AS isExternal,
    (SELECT c.id FROM tblUserItemCertificate c WHERE c.user_id = h.user_id AND c.item_id = h.item_id LIMIT 1) AS certificate_id,
    (SELECT s.id FROM tblUserItemScores s WHERE s.user_id = h.user_id AND s.item_id = h.item_id AND s.referenceScore_id IS NULL LIMIT 1) AS educationTime_id,
    h.session_id, CAST(h.startDate AS datetime) AS startDate,
    CAST(NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.session_id = h.session_id AND n.startDate > h.startDate) AS bit) AS isLatestStatusForSession
FROM tblStatusUserItemHistory h
JOIN tblArchivedUsers a ON a.archivedUser_id = h.user_id
JOIN tableUsers ou ON ou.intUserCn = a.user_id
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE ou.mandator_id = @mandator_id
  AND EXISTS (SELECT 1 FROM tblPreDeletionDetail p JOIN tblCleanUpDailyLog l ON l.id = p.dailyLog_id
      WHERE p.status_id = h.id AND l.deleteStart <= DATEADD(day, -@deleteStatusPhysicalAfterDays, getdate()))
ORDER BY h.startDate;
