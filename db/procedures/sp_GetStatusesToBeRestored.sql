-- sp_GetStatusesToBeRestored @mandator_id, @itemIds typeGuidList: the pre-deleted statuses given (by status id) of the mandator’s archived users, with the other pre-deleted statuses of the same user and item, and what belongs to them
SELECT h.id AS status_id, h.item_id, h.user_id, ou.descUserCn AS userName, i.title AS itemTitle, CAST(h.startDate AS datetime) AS startDate,
    CAST(i.itemType_id AS int) AS itemType_id, CAST(i.isExternal AS bit) AS isExternal, h.session_id,
    (SELECT c.id FROM tblUserItemCertificate c WHERE c.user_id = h.user_id AND c.item_id = h.item_id LIMIT 1) AS certificate_id,
    (SELECT s.id FROM tblUserItemScores s WHERE s.user_id = h.user_id AND s.item_id = h.item_id AND s.referenceScore_id IS NULL LIMIT 1) AS educationTime_id,
    CAST(NOT EXISTS (SELECT 1 FROM tblStatusUserItemHistory n WHERE n.session_id = h.session_id AND n.startDate > h.startDate) AS bit) AS isLatestStatusForSession
FROM tblStatusUserItemHistory h
JOIN tblArchivedUsers a ON a.archivedUser_id = h.user_id
JOIN tableUsers ou ON ou.intUserCn = a.user_id
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE ou.mandator_id = @mandator_id
  AND EXISTS (SELECT 1 FROM tblPreDeletionDetail p WHERE p.status_id = h.id)
  AND EXISTS (SELECT 1 FROM @itemIds x JOIN tblStatusUserItemHistory g ON g.id = x.id WHERE g.user_id = h.user_id AND g.item_id = h.item_id)
ORDER BY h.startDate;
