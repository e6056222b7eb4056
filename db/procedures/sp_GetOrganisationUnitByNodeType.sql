-- sp_GetOrganisationUnitByNodeType @mandator_id, @nodeType: the id of the mandator's organisation unit of that node
-- type (OrgUnitNodeType: 1 the root, 100 the node of the users not assigned); the root is the mandator's id when it has
-- no row.
SELECT id FROM (
    SELECT id, 0 AS rank FROM tblOrganisationUnits WHERE mandator_id = @mandator_id AND nodeType = @nodeType AND deleted = 0
    UNION ALL SELECT id, 1 FROM tableMandators WHERE id = @mandator_id AND @nodeType = 1)
ORDER BY rank LIMIT 1;
