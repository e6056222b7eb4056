-- sp_MoveRulesToPage @items (typeGuidList), @mandator_id, @sortOrder, @filterEnabled, @filter, @filterModifiedBy,
-- @pageIndex, @pageSize: moves the mandator's rules @items to the top of page @pageIndex (0-based, @pageSize rules a
-- page) of the rule list as it is shown: the other rules filtered as the list is (enabled or not, title, login of who
-- changed them last; NULL: any) in their order (@sortOrder 0: ascending sortOrder, 1: descending); past the last page
-- at its end. Then all the mandator's rules are numbered 1, 2, ... in the new order.
DROP TABLE IF EXISTS temp.ruleMoves;
CREATE TEMP TABLE ruleMoves AS
SELECT r.id, CASE WHEN r.id IN (SELECT id FROM @items) THEN 1 ELSE 0 END AS moved,
    CAST(ROW_NUMBER() OVER (PARTITION BY r.id IN (SELECT id FROM @items) ORDER BY r.sortOrder, r.title) AS real) AS pos,
    (ifnull(@filterEnabled, r.isEnabled) = r.isEnabled AND (@filter IS NULL OR r.title LIKE '%' || @filter || '%')
     AND (@filterModifiedBy IS NULL OR r.modifiedBy IN (SELECT intUserCn FROM tableUsers WHERE descUserCn LIKE '%' || @filterModifiedBy || '%'))) AS shown
FROM tblTargetGroupAssignmentRules r
WHERE r.mandator_id = @mandator_id;

-- the rule that is now first on the page (NULL past the end), by its place among the others
SELECT (SELECT a.pos FROM temp.ruleMoves a WHERE a.moved = 0 AND a.shown = 1
        ORDER BY CASE WHEN @sortOrder = 1 THEN -a.pos ELSE a.pos END
        LIMIT 1 OFFSET max(0, ifnull(@pageIndex, 0) * ifnull(@pageSize, 0))) AS [@anchor],
    (SELECT COUNT(*) + 1.0 FROM temp.ruleMoves WHERE moved = 1) AS [@parts];

UPDATE temp.ruleMoves
SET pos = CASE WHEN @sortOrder = 1 THEN ifnull(@anchor, 0) + 1 - pos / @parts
               ELSE ifnull(@anchor, (SELECT COUNT(*) + 1 FROM temp.ruleMoves WHERE moved = 0)) - 1 + pos / @parts END
WHERE moved = 1;

UPDATE tblTargetGroupAssignmentRules
SET sortOrder = (SELECT n.place FROM (SELECT id, ROW_NUMBER() OVER (ORDER BY pos) AS place FROM temp.ruleMoves) n
                 WHERE n.id = tblTargetGroupAssignmentRules.id)
WHERE mandator_id = @mandator_id;

DROP TABLE temp.ruleMoves;

SELECT 0 AS [@RETURN_VALUE];
