-- sp_DeleteTargetGroupAssignmentRulePhysical @rule_id: deletes the rule with its query tree, conditions and target groups.
WITH RECURSIVE tree(id) AS (
    SELECT query_id FROM tblTargetGroupAssignmentRules WHERE id = @rule_id
    UNION SELECT q.id FROM tblTargetGroupAssignmentQueries q JOIN tree t ON q.parent_id = t.id
)
DELETE FROM tblTargetGroupAssignmentUserConditions WHERE query_id IN (SELECT id FROM tree);

WITH RECURSIVE tree(id) AS (
    SELECT query_id FROM tblTargetGroupAssignmentRules WHERE id = @rule_id
    UNION SELECT q.id FROM tblTargetGroupAssignmentQueries q JOIN tree t ON q.parent_id = t.id
)
DELETE FROM tblTargetGroupAssignmentQueries WHERE id IN (SELECT id FROM tree);

DELETE FROM tblTargetGroupAssignmentTargetGroupConditions
WHERE group_id IN (SELECT id FROM tblTargetGroupAssignmentTargetGroups WHERE rule_id = @rule_id);
DELETE FROM tblTargetGroupAssignmentTargetGroups WHERE rule_id = @rule_id;
DELETE FROM tblTargetGroupAssignmentRules WHERE id = @rule_id;

SELECT 0 AS [@RETURN_VALUE];
