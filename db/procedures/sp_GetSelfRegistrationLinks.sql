-- sp_GetSelfRegistrationLinks @mandator_id, @recordsInDatabase OUTPUT, @recordsPerPage, @cursorPos, @sortOrder
-- (BOSelfRegistration.SortSpec), @globalSearch, @filter (activation type): a page (from row @cursorPos, 1-based,
-- @recordsPerPage rows, all when NULL) of the mandator's self-registration links that are not deleted, with the number of
-- users waiting for activation (pendingUsers); @recordsInDatabase: how many there are in all.
DROP TABLE IF EXISTS temp.linkPage;
CREATE TEMP TABLE linkPage AS
SELECT l.id,
    (SELECT COUNT(*) FROM tblSelfRegisteredUsers s WHERE s.selfRegistrationLink_id = l.id AND s.status = 0) AS pendingUsers,
    (SELECT descUserCn FROM tableUsers WHERE intUserCn = l.createdBy) AS createdByName,
    (SELECT descUserCn FROM tableUsers WHERE intUserCn = l.modifiedBy) AS modifiedByName
FROM tblSelfRegistrationLinks l
WHERE l.mandator_id = @mandator_id AND l.deleted = 0
  AND (@filter IS NULL OR l.activationType = @filter)
  AND (@globalSearch IS NULL OR l.title LIKE '%' || @globalSearch || '%' OR l.description LIKE '%' || @globalSearch || '%');

SELECT COUNT(*) AS [@recordsInDatabase] FROM linkPage;

SELECT l.id, l.title, l.description, l.isGlobal, l.isActive, l.activationType, l.created, l.modified,
    CAST(p.pendingUsers AS int) AS pendingUsers, CAST(p.createdByName AS nvarchar(255)) AS createdBy,
    CAST(p.modifiedByName AS nvarchar(255)) AS modifiedBy
FROM tblSelfRegistrationLinks l JOIN linkPage p ON p.id = l.id
ORDER BY
    CASE ifnull(@sortOrder, 0) WHEN 0 THEN l.title WHEN 2 THEN l.description WHEN 4 THEN p.createdByName
        WHEN 6 THEN l.created WHEN 8 THEN l.activationType WHEN 10 THEN p.pendingUsers WHEN 12 THEN l.modified
        WHEN 14 THEN p.modifiedByName END ASC,
    CASE @sortOrder WHEN 1 THEN l.title WHEN 3 THEN l.description WHEN 5 THEN p.createdByName
        WHEN 7 THEN l.created WHEN 9 THEN l.activationType WHEN 11 THEN p.pendingUsers WHEN 13 THEN l.modified
        WHEN 15 THEN p.modifiedByName END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE linkPage;

SELECT 0 AS [@RETURN_VALUE];
