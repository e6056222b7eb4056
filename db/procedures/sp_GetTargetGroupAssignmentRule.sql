-- sp_GetTargetGroupAssignmentRule @ruleId: the rule in five result sets: the rule; its target groups; their conditions;
-- the nodes of its query tree, each after its parent (root: parent_id NULL); the user conditions of the nodes.
SELECT id, mandator_id, title, description, isEnabled, exclusive, query_id, sqlQuery, sortOrder
FROM tblTargetGroupAssignmentRules WHERE id = @ruleId;

SELECT id, rule_id, sortOrder FROM tblTargetGroupAssignmentTargetGroups WHERE rule_id = @ruleId ORDER BY sortOrder;

SELECT c.id, c.group_id, c.title, c.fieldName, c.fieldStart, c.fieldEnd, c.sortOrder
FROM tblTargetGroupAssignmentTargetGroupConditions c
JOIN tblTargetGroupAssignmentTargetGroups g ON g.id = c.group_id
WHERE g.rule_id = @ruleId
ORDER BY g.sortOrder, c.sortOrder;

WITH RECURSIVE tree(id, depth) AS (
    SELECT query_id, 0 FROM tblTargetGroupAssignmentRules WHERE id = @ruleId
    UNION ALL SELECT q.id, t.depth + 1 FROM tblTargetGroupAssignmentQueries q JOIN tree t ON q.parent_id = t.id WHERE t.depth < 100
)
SELECT q.id, q.parent_id, q.logicalOperator
FROM tblTargetGroupAssignmentQueries q JOIN tree t ON t.id = q.id
ORDER BY t.depth;

WITH RECURSIVE tree(id) AS (
    SELECT query_id FROM tblTargetGroupAssignmentRules WHERE id = @ruleId
    UNION SELECT q.id FROM tblTargetGroupAssignmentQueries q JOIN tree t ON q.parent_id = t.id
)
SELECT c.id, c.query_id, c.fieldName, c.fieldType, c.operator, c.value, c.fieldStart, c.fieldEnd, c.sortOrder
FROM tblTargetGroupAssignmentUserConditions c
WHERE c.query_id IN (SELECT id FROM tree)
ORDER BY c.sortOrder;

SELECT 0 AS [@RETURN_VALUE];
