-- sp_ReorderTargetGroupAssignmentRules @tgRules (typeGuidList), @mandator_id, @newIndex: moves the mandator's rules
-- @tgRules (in their order) to the place @newIndex (0-based) of the mandator's other rules, ordered by sortOrder, and
-- numbers all the mandator's rules 1, 2, ... in the new order.
DROP TABLE IF EXISTS temp.ruleOrder;
CREATE TEMP TABLE ruleOrder AS
SELECT r.id, r.id IN (SELECT id FROM @tgRules) AS moved,
    ROW_NUMBER() OVER (PARTITION BY r.id IN (SELECT id FROM @tgRules) ORDER BY r.sortOrder, r.title) AS rank
FROM tblTargetGroupAssignmentRules r
WHERE r.mandator_id = @mandator_id;

UPDATE temp.ruleOrder
SET rank = max(0, min(ifnull(@newIndex, 0), (SELECT COUNT(*) FROM temp.ruleOrder WHERE moved = 0)))
    + rank / ((SELECT COUNT(*) FROM temp.ruleOrder WHERE moved = 1) + 1.0)
WHERE moved = 1;

UPDATE tblTargetGroupAssignmentRules
SET sortOrder = (SELECT COUNT(*) FROM temp.ruleOrder o2 JOIN temp.ruleOrder o ON o.id = tblTargetGroupAssignmentRules.id
                 WHERE o2.rank <= o.rank)
WHERE mandator_id = @mandator_id;

DROP TABLE temp.ruleOrder;

SELECT 0 AS [@RETURN_VALUE];
