-- sp_GetDirectChildrenOrganisationUnitsForUserAndParent @user_id, @parentOuId: the units (not deleted) right below
-- @parentOuId (below the root of the user's mandator when NULL) that the user sees in his tree: all of them when his
-- role has the function FcnIsAuthorizedForAllOrgUnits (258) or he manages @parentOuId or a unit above it, else those he
-- is manager or delegate of or that lead to one (a unit below them); managed '1'/'0': he may act on it; children
-- '1'/'0'.
DROP TABLE IF EXISTS temp.userUnits;
CREATE TEMP TABLE userUnits AS SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@user_id,
    (SELECT mandator_id FROM tableUsers WHERE intUserCn = @user_id),
    (SELECT COUNT(*) FROM tableUsers u JOIN tblRolesFunctions rf ON rf.mandator_id = u.mandator_id AND rf.role_id = u.securityId
     WHERE u.intUserCn = @user_id AND rf.function_id = 258));

WITH RECURSIVE withAbove(id) AS (
    SELECT id FROM temp.userUnits
    UNION SELECT c.parent_id FROM withAbove a JOIN tblOrganisationUnits c ON c.id = a.id
)
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN ou.id IN (SELECT id FROM temp.userUnits) THEN '1' ELSE '0' END AS nvarchar(1)) AS managed,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.id IN (SELECT id FROM withAbove)) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tblOrganisationUnits ou
WHERE ou.deleted = 0 AND ou.id IN (SELECT id FROM withAbove)
  AND ou.parent_id = ifnull(@parentOuId, (SELECT mandator_id FROM tableUsers WHERE intUserCn = @user_id))
ORDER BY ou.title;

DROP TABLE temp.userUnits;
