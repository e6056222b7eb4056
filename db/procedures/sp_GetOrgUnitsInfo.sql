-- sp_GetOrgUnitsInfo @guidList (typeGuidList), @mandatorId: the tree of the item's organisation units: the units of
-- the list (IsAssigned 1) and the units above them up to the mandator's root (IsAssigned 0), of the mandator, not
-- deleted (OrgUnitNode: Id, ParentId, Title, NodeType, IsAssigned).
WITH RECURSIVE tree(id) AS (
    SELECT ou.id FROM tblOrganisationUnits ou
    WHERE ou.id IN (SELECT id FROM @guidList) AND ou.mandator_id = @mandatorId AND ou.deleted = 0
    UNION
    SELECT ou.parent_id FROM tblOrganisationUnits ou JOIN tree t ON t.id = ou.id WHERE ou.parent_id IS NOT NULL
)
SELECT ou.id AS Id, ou.parent_id AS ParentId, ou.title AS Title, ou.nodeType AS NodeType,
       CAST(ou.id IN (SELECT id FROM @guidList) AS bit) AS IsAssigned
FROM tblOrganisationUnits ou
WHERE ou.id IN (SELECT id FROM tree) AND ou.mandator_id = @mandatorId AND ou.deleted = 0
ORDER BY ou.nodeType, ou.title;
