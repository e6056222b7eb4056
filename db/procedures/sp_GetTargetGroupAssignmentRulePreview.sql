-- sp_GetTargetGroupAssignmentRulePreview @mandator_id, @query, @pattern1, @pattern2, @filterBy, @filterId,
-- @filterDepartment, @sortBy, @sortAscending, @cursorPos, @maxRecords, @maxRecordsInDatabase OUTPUT: a page (from row
-- @cursorPos, 1-based, @maxRecords rows) of the mandator's users that the rule condition @query (QueryTree.GetSql)
-- matches, run over the users with their organisation units and custom attributes (vTargetGroupRuleUsers) as the rule
-- job runs it, filtered by the patterns (in login and names, or @filterBy: login, name), id and division; ordered by
-- login or last name (@sortBy lastname); @maxRecordsInDatabase: how many there are in all.
DROP TABLE IF EXISTS temp.rulePreview;
CREATE TEMP TABLE rulePreview (user_id int);

SELECT 'INSERT INTO temp.rulePreview (user_id) SELECT DISTINCT intUserCn FROM vTargetGroupRuleUsers WHERE mandator_id = ' || quote(lower(@mandator_id))
    || ' AND ' || @query || ';' AS [@sql]
WHERE ifnull(@query, '') <> '';

EXEC (@sql);

DELETE FROM temp.rulePreview
WHERE user_id NOT IN (SELECT intUserCn FROM v_Users u
    WHERE (@pattern1 IS NULL OR (ifnull(@filterBy, '') IN ('', 'login') AND upper(u.descUserCn) LIKE '%' || @pattern1 || '%')
           OR (ifnull(@filterBy, '') IN ('', 'name') AND (upper(u.lastname) LIKE '%' || @pattern1 || '%' OR upper(u.firstname) LIKE '%' || @pattern1 || '%')))
      AND (@pattern2 IS NULL OR (ifnull(@filterBy, '') IN ('', 'login') AND upper(u.descUserCn) LIKE '%' || @pattern2 || '%')
           OR (ifnull(@filterBy, '') IN ('', 'name') AND (upper(u.lastname) LIKE '%' || @pattern2 || '%' OR upper(u.firstname) LIKE '%' || @pattern2 || '%')))
      AND (ifnull(@filterId, '') = '' OR CAST(u.intUserCn AS text) = @filterId)
      AND (ifnull(@filterDepartment, '') = '' OR u.division LIKE '%' || @filterDepartment || '%'));

SELECT COUNT(*) AS [@maxRecordsInDatabase] FROM rulePreview;

SELECT u.intUserCn, u.descUserCn, u.firstname, u.lastname, u.division
FROM v_Users u JOIN rulePreview p ON p.user_id = u.intUserCn
ORDER BY CASE WHEN ifnull(@sortAscending, 1) = 1 THEN CASE WHEN lower(ifnull(@sortBy, '')) = 'lastname' THEN u.lastname ELSE u.descUserCn END END ASC,
    CASE WHEN @sortAscending = 0 THEN CASE WHEN lower(ifnull(@sortBy, '')) = 'lastname' THEN u.lastname ELSE u.descUserCn END END DESC
LIMIT CASE WHEN ifnull(@maxRecords, 0) < 1 THEN -1 ELSE @maxRecords END OFFSET CASE WHEN ifnull(@cursorPos, 1) < 1 THEN 0 ELSE ifnull(@cursorPos, 1) - 1 END;

DROP TABLE rulePreview;
