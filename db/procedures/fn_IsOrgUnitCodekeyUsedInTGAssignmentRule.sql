-- fn_IsOrgUnitCodekeyUsedInTGAssignmentRule(@codekey, @mandator_id): 1 when a user condition on the organisation unit
-- (fieldName 'codekey', in any node of the query tree) of a target group assignment rule of the mandator names the code
-- key, else 0. (The arguments are read once, in "args", so that a column an argument names is the caller's.)
WITH RECURSIVE args(codekey, mandator_id) AS (SELECT @codekey, @mandator_id),
node(id) AS (
    SELECT c.query_id FROM tblTargetGroupAssignmentUserConditions c JOIN args a ON c.fieldName = 'codekey' AND c.value = a.codekey
    UNION SELECT q.parent_id FROM tblTargetGroupAssignmentQueries q JOIN node n ON q.id = n.id WHERE q.parent_id IS NOT NULL
)
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTargetGroupAssignmentRules r JOIN node n ON r.query_id = n.id JOIN args a ON r.mandator_id = a.mandator_id)
    THEN 1 ELSE 0 END
