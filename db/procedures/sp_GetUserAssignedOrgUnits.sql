-- sp_GetUserAssignedOrgUnits @user_id: the organisation units of the user (id, node type, title, the path of titles from
-- the top) with his position in each.
WITH RECURSIVE path(id, unit_id, parent_id, orgUnitPath, depth) AS (
    SELECT ou.id, ou.id, ou.parent_id, ou.title, 0 FROM tblOrganisationUnits ou
    WHERE ou.id IN (SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @user_id)
    UNION ALL SELECT p.id, o.id, o.parent_id, o.title || ' / ' || p.orgUnitPath, p.depth + 1
    FROM path p JOIN tblOrganisationUnits o ON o.id = p.parent_id AND o.id <> p.unit_id AND o.nodeType <> 1
    WHERE p.depth < 100
)
SELECT ou.id AS organisationUnit_id, ou.nodeType, ou.title,
    CAST((SELECT orgUnitPath FROM path WHERE path.id = ou.id ORDER BY depth DESC LIMIT 1) AS nvarchar(-1)) AS orgUnitPath, uo.position
FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
WHERE uo.user_id = @user_id AND ou.deleted = 0
ORDER BY ou.title, uo.position;
