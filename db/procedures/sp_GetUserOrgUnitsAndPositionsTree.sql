-- sp_GetUserOrgUnitsAndPositionsTree @user_id, @requesting_user_id, @requesting_user_mandator_id,
-- @can_requesting_user_see_all_orgunits, @canRequestingUserSeeAllAssignedOrgUnits OUTPUT: the tree of the user's
-- organisation units that the requesting user may see (all of his mandator, or those he is manager or delegate of and
-- the units below them: fn_GetManagedOrganisationUnits): each such unit of the user once per position (IsAssigned 1,
-- Position) and the units above them (IsAssigned 0, Position NULL); Id, ParentId, Title, NodeType. The output: whether
-- the requesting user sees all of the user's units.
DROP TABLE IF EXISTS temp.visibleUnits;
CREATE TEMP TABLE visibleUnits AS
SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@requesting_user_id, @requesting_user_mandator_id, @can_requesting_user_see_all_orgunits);

SELECT CAST(NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0
                        WHERE uo.user_id = @user_id AND uo.organisationunit_id NOT IN (SELECT id FROM temp.visibleUnits)) AS bit)
    AS [@canRequestingUserSeeAllAssignedOrgUnits];

WITH RECURSIVE above(id, depth) AS (
    SELECT uo.organisationunit_id, 0 FROM tblUsersOrganisationUnits uo
    WHERE uo.user_id = @user_id AND uo.organisationunit_id IN (SELECT id FROM temp.visibleUnits)
    UNION SELECT ou.parent_id, a.depth + 1 FROM above a JOIN tblOrganisationUnits ou ON ou.id = a.id
    WHERE a.depth < 100 AND ou.parent_id IN (SELECT id FROM tblOrganisationUnits)
)
SELECT ou.id AS Id, ou.parent_id AS ParentId, ou.title AS Title, ou.nodeType AS NodeType,
    CAST(CASE WHEN uo.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS IsAssigned, uo.position AS Position
FROM tblOrganisationUnits ou
LEFT JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = ou.id AND uo.user_id = @user_id
    AND ou.id IN (SELECT id FROM temp.visibleUnits)
WHERE ou.id IN (SELECT id FROM above)
ORDER BY (SELECT MAX(depth) FROM above WHERE above.id = ou.id) DESC, ou.title, uo.position;

DROP TABLE temp.visibleUnits;
