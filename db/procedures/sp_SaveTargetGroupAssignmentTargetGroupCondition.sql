-- sp_SaveTargetGroupAssignmentTargetGroupCondition @id, @group_id, @title, @fieldName, @fieldStart, @fieldEnd, @sortOrder:
-- saves a condition (a part of the title) of a target group of a rule: a fixed title, or the user field @fieldName
-- (characters @fieldStart to @fieldEnd when given).
INSERT OR REPLACE INTO tblTargetGroupAssignmentTargetGroupConditions (id, group_id, title, fieldName, fieldStart, fieldEnd, sortOrder)
VALUES (lower(@id), lower(@group_id), @title, @fieldName, @fieldStart, @fieldEnd, @sortOrder);

SELECT 0 AS [@RETURN_VALUE];
