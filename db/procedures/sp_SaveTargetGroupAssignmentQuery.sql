-- sp_SaveTargetGroupAssignmentQuery @id, @parent_id, @logicalOperator: saves a node of a rule's query tree.
INSERT OR REPLACE INTO tblTargetGroupAssignmentQueries (id, parent_id, logicalOperator)
VALUES (lower(@id), lower(@parent_id), @logicalOperator);

SELECT 0 AS [@RETURN_VALUE];
