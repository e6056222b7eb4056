-- sp_GetCountOfTargetGroupAssignmentsByRules @ruleIds (typeGuidList): how many assignments of users to target groups
-- the rules made (tblUsersTargetGroups.rule_id), e.g. before they are deleted.
SELECT CAST(COUNT(*) AS int) AS assignmentCount
FROM tblUsersTargetGroups
WHERE rule_id IN (SELECT id FROM @ruleIds);
