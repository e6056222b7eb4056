-- sp_GetSelfRegisteredUsers @selfRegistrationLink_id, @recordsInDatabase OUTPUT, @recordsPerPage, @cursorPos, @sortOrder
-- (BOSelfRegistration.SortSpecUsers), @globalSearch, @filterStatus, @filterModifiedBy: a page (from row @cursorPos,
-- 1-based, @recordsPerPage rows, all when NULL) of the users registered through the link, filtered by name/login, status
-- and the login of who changed the status last; @recordsInDatabase: how many there are in all.
DROP TABLE IF EXISTS temp.regPage;
CREATE TEMP TABLE regPage AS
SELECT s.id, (SELECT descUserCn FROM tableUsers WHERE intUserCn = s.statusModifiedBy) AS modifiedByName
FROM tblSelfRegisteredUsers s
WHERE s.selfRegistrationLink_id = @selfRegistrationLink_id AND s.status <> 3
  AND (@filterStatus IS NULL OR s.status = @filterStatus)
  AND (@globalSearch IS NULL OR s.login LIKE '%' || @globalSearch || '%' OR s.firstname LIKE '%' || @globalSearch || '%'
       OR s.lastname LIKE '%' || @globalSearch || '%')
  AND (@filterModifiedBy IS NULL OR EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = s.statusModifiedBy AND descUserCn LIKE '%' || @filterModifiedBy || '%'));

SELECT COUNT(*) AS [@recordsInDatabase] FROM regPage;

SELECT s.id, s.login, s.firstname, s.lastname, s.email, s.status, s.statusReason, s.user_id, s.created, s.statusModified,
    CAST(p.modifiedByName AS nvarchar(255)) AS modifiedBy
FROM tblSelfRegisteredUsers s JOIN regPage p ON p.id = s.id
ORDER BY
    CASE ifnull(@sortOrder, 2) WHEN 0 THEN s.lastname WHEN 2 THEN s.firstname WHEN 4 THEN s.login WHEN 6 THEN s.status
        WHEN 8 THEN p.modifiedByName WHEN 10 THEN s.created END ASC,
    CASE @sortOrder WHEN 1 THEN s.lastname WHEN 3 THEN s.firstname WHEN 5 THEN s.login WHEN 7 THEN s.status
        WHEN 9 THEN p.modifiedByName WHEN 11 THEN s.created END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE regPage;

SELECT 0 AS [@RETURN_VALUE];
