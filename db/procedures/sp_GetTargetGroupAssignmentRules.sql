-- sp_GetTargetGroupAssignmentRules @filter, @mandator_id, @sortBy, @sortOrder, @cursorPos, @maxRecords, @filterEnabled,
-- @filterExclusive, @filterModifiedBy, @maxRecordsInDatabase OUTPUT: a page (from row @cursorPos, 1-based, @maxRecords
-- rows, all when NULL or below 1) of the mandator's rules, filtered by title, enabled/exclusive (-1: either) and the login
-- of who changed them last, in their order (or by @sortBy: title, modified; @sortOrder 1: descending);
-- @maxRecordsInDatabase: how many there are in all.
DROP TABLE IF EXISTS temp.rulePage;
CREATE TEMP TABLE rulePage AS
SELECT r.id, (SELECT descUserCn FROM tableUsers WHERE intUserCn = r.modifiedBy) AS modifiedByName
FROM tblTargetGroupAssignmentRules r
WHERE r.mandator_id = @mandator_id
  AND (@filter IS NULL OR r.title LIKE '%' || @filter || '%')
  AND (ifnull(@filterEnabled, -1) = -1 OR r.isEnabled = @filterEnabled)
  AND (ifnull(@filterExclusive, -1) = -1 OR r.exclusive = @filterExclusive)
  AND (@filterModifiedBy IS NULL OR EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = r.modifiedBy AND descUserCn LIKE '%' || @filterModifiedBy || '%'));

SELECT COUNT(*) AS [@maxRecordsInDatabase] FROM rulePage;

SELECT r.id, r.title, r.description, r.isEnabled, r.exclusive, r.sortOrder, r.lastExecuted, r.modified,
    CAST(p.modifiedByName AS nvarchar(255)) AS modifiedBy
FROM tblTargetGroupAssignmentRules r JOIN rulePage p ON p.id = r.id
ORDER BY
    CASE WHEN ifnull(@sortOrder, 0) = 0 THEN CASE lower(ifnull(@sortBy, '')) WHEN 'title' THEN r.title WHEN 'modified' THEN r.modified ELSE r.sortOrder END END ASC,
    CASE WHEN @sortOrder = 1 THEN CASE lower(ifnull(@sortBy, '')) WHEN 'title' THEN r.title WHEN 'modified' THEN r.modified ELSE r.sortOrder END END DESC
LIMIT CASE WHEN ifnull(@maxRecords, 0) < 1 THEN -1 ELSE @maxRecords END OFFSET CASE WHEN ifnull(@cursorPos, 1) < 1 THEN 0 ELSE ifnull(@cursorPos, 1) - 1 END;

DROP TABLE rulePage;
