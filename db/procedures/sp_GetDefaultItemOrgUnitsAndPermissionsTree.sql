-- sp_GetDefaultItemOrgUnitsAndPermissionsTree @ownerId, @defaultOUPermission: the organisation units a new item of
-- the owner gets (OrgUnitPermissionNode): the units the owner is assigned to (IsAssigned 1, with the right
-- @defaultOUPermission) and the units above them up to the root (IsAssigned 0, no right), not deleted.
WITH RECURSIVE owned(id) AS (
    SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @ownerId
), tree(id) AS (
    SELECT id FROM owned
    UNION
    SELECT ou.parent_id FROM tblOrganisationUnits ou JOIN tree t ON t.id = ou.id WHERE ou.parent_id IS NOT NULL
)
SELECT ou.id AS Id, ou.parent_id AS ParentId, ou.title AS Title, ou.nodeType AS NodeType,
       CAST(ou.id IN (SELECT id FROM owned) AS bit) AS IsAssigned,
       CAST(CASE WHEN ou.id IN (SELECT id FROM owned) THEN @defaultOUPermission END AS int) AS OrganisationUnitPermission,
       CAST(0 AS bit) AS IsAuthorizationTemplate
FROM tblOrganisationUnits ou
WHERE ou.id IN (SELECT id FROM tree) AND ou.deleted = 0
ORDER BY ou.nodeType, ou.title;
