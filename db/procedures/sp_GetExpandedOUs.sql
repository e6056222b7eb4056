-- sp_GetExpandedOUs @parentOuIds (typeGuidList): the organisation units a tree must expand to show the units
-- @parentOuIds: those units and all units above them (ids).
WITH RECURSIVE expanded(id, depth) AS (
    SELECT id, 0 FROM @parentOuIds
    UNION SELECT ou.parent_id, e.depth + 1 FROM expanded e JOIN tblOrganisationUnits ou ON ou.id = e.id
    WHERE ou.parent_id IS NOT NULL AND e.depth < 100
)
SELECT DISTINCT CAST(id AS uniqueidentifier) AS id FROM expanded;
