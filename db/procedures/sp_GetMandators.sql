-- sp_GetMandators @sortOrder, @current_user_id, @onlyOwnMandator, @cursorPos, @recordsPerPage, @pattern1, @pattern2, @includeDeleted, @withStatistics, @mandator_ids (typeGuidList):
-- one page (from record @cursorPos, @recordsPerPage records; all when NULL) of the mandators whose name or description
-- is like @pattern1 (and @pattern2), not deleted ones unless @includeDeleted, only those of @mandator_ids when it has
-- rows, only the mandator of @current_user_id when @onlyOwnMandator; sorted by @sortOrder (0/1 name, 2/3 description,
-- 4/5 host, ascending/descending). recordsInDatabase: the number of all matching mandators; userCount with @withStatistics.
SELECT m.id, m.name, m.description, m.host, m.educationProvider, m.companyId, m.logicallyDeletionDate, m.deleted,
    m.created, m.modified,
    CAST(CASE WHEN @withStatistics = 1 THEN (SELECT count(*) FROM tableUsers u WHERE u.mandator_id = m.id AND u.deleted = 0) END AS int) AS userCount,
    CAST(count(*) OVER () AS int) AS recordsInDatabase
FROM tableMandators m
WHERE (@includeDeleted = 1 OR m.deleted = 0)
  AND (@pattern1 IS NULL OR m.name LIKE @pattern1 OR m.description LIKE @pattern1)
  AND (@pattern2 IS NULL OR m.name LIKE @pattern2 OR m.description LIKE @pattern2)
  AND (NOT EXISTS (SELECT 1 FROM @mandator_ids) OR m.id IN (SELECT id FROM @mandator_ids))
  AND (ifnull(@onlyOwnMandator, 0) = 0 OR m.id = (SELECT mandator_id FROM tableUsers WHERE intUserCn = @current_user_id))
ORDER BY
    CASE WHEN @sortOrder = 0 THEN m.name END ASC,
    CASE WHEN @sortOrder = 1 THEN m.name END DESC,
    CASE WHEN @sortOrder = 2 THEN m.description END ASC,
    CASE WHEN @sortOrder = 3 THEN m.description END DESC,
    CASE WHEN @sortOrder = 4 THEN m.host END ASC,
    CASE WHEN @sortOrder = 5 THEN m.host END DESC,
    m.name
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
