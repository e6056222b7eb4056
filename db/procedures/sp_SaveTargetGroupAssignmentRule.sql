-- sp_SaveTargetGroupAssignmentRule @id, @mandator_id, @title, @description, @isEnabled, @exclusive, @query_id, @sqlQuery,
-- @current_user_id: saves the rule (a new one, last in the order, when @id is NULL) with the root of its query tree and
-- its SQL condition; nodes of its former query tree that are no longer part of it go. Result: its id.
SELECT lower(ifnull(@id, newid())) AS [@id];

WITH RECURSIVE tree(id) AS (
    SELECT lower(@query_id)
    UNION SELECT q.id FROM tblTargetGroupAssignmentQueries q JOIN tree t ON q.parent_id = t.id
), oldTree(id) AS (
    SELECT query_id FROM tblTargetGroupAssignmentRules WHERE id = @id
    UNION SELECT q.id FROM tblTargetGroupAssignmentQueries q JOIN oldTree t ON q.parent_id = t.id
)
DELETE FROM tblTargetGroupAssignmentUserConditions
WHERE query_id IN (SELECT id FROM oldTree) AND query_id NOT IN (SELECT id FROM tree WHERE id IS NOT NULL);

DELETE FROM tblTargetGroupAssignmentQueries
WHERE id IN (SELECT query_id FROM tblTargetGroupAssignmentRules WHERE id = @id AND query_id <> ifnull(@query_id, ''));

UPDATE tblTargetGroupAssignmentRules
SET title = @title, description = @description, isEnabled = @isEnabled, exclusive = @exclusive, query_id = lower(@query_id),
    sqlQuery = @sqlQuery, modified = getdate(), modifiedBy = @current_user_id
WHERE id = @id;

INSERT INTO tblTargetGroupAssignmentRules (id, mandator_id, title, description, isEnabled, exclusive, query_id, sqlQuery,
    sortOrder, created, createdBy, modified, modifiedBy)
SELECT @id, @mandator_id, @title, @description, @isEnabled, @exclusive, lower(@query_id), @sqlQuery,
    (SELECT ifnull(MAX(sortOrder), 0) + 1 FROM tblTargetGroupAssignmentRules WHERE mandator_id = @mandator_id),
    getdate(), @current_user_id, getdate(), @current_user_id
WHERE NOT EXISTS (SELECT 1 FROM tblTargetGroupAssignmentRules WHERE id = @id);

SELECT id FROM tblTargetGroupAssignmentRules WHERE id = @id;
