-- sp_SaveTargetGroupAssignmentTargetGroup @id, @rule_id, @sortOrder: saves a target group of a rule.
INSERT OR REPLACE INTO tblTargetGroupAssignmentTargetGroups (id, rule_id, sortOrder)
VALUES (lower(@id), lower(@rule_id), @sortOrder);

SELECT 0 AS [@RETURN_VALUE];
