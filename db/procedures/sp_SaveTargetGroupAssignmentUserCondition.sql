-- sp_SaveTargetGroupAssignmentUserCondition @id, @query_id, @fieldName, @fieldType, @fieldStart, @fieldEnd, @operator,
-- @value, @sortOrder: saves a user condition of a node of a rule's query tree.
INSERT OR REPLACE INTO tblTargetGroupAssignmentUserConditions (id, query_id, fieldName, fieldType, fieldStart, fieldEnd, operator, value, sortOrder)
VALUES (lower(@id), lower(@query_id), @fieldName, @fieldType, @fieldStart, @fieldEnd, @operator, @value, @sortOrder);

SELECT 0 AS [@RETURN_VALUE];
